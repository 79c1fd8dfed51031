/*
 * Holds a per-kiosk total alongside location text and tahun and bulan strings. No table name, key
 * or length limit is fixed by attributes.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace SignalBroker.Models
{
    public class V_FREQ_ERROR
    {
        public int id { get; set; }
        public string kd_kiosk { get; set; }
        public string province { get; set; }
        public string location { get; set; }
        public string address { get; set; }
        public int total { get; set; }
        public string tahun { get; set; }
        public string bulan { get; set; }
    }
}
