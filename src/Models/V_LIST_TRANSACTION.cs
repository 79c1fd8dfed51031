using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace SignalBroker.Models
{
    /// <summary>
    /// Same shape as V_LIST_DATA_TRANSACTION without unique_id; keyless in the context, since id
    /// repeats across the year and month rows of one kiosk.
    /// </summary>
    public class V_LIST_TRANSACTION
    {
        public int id { get; set; }
        public string kd_kiosk { get; set; }
        public string province { get; set; }
        public string location { get; set; }
        public string address { get; set; }
        public int cetak { get; set; }
        public int verif { get; set; }
        public int total { get; set; }
        public string tahun { get; set; }
        public string bulan { get; set; }
    }
}
