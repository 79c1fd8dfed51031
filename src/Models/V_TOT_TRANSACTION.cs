/*
 * Row of an id plus three non-nullable int counts: total, cetak and verif.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace SignalBroker.Models
{
    public class V_TOT_TRANSACTION
    {
        public int id { get; set; }
        public int total { get; set; }
        public int cetak { get; set; }
        public int verif { get; set; }
    }
}
