using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace SignalBroker.Models
{
    /// <summary>
    /// id alone can repeat across year and month rows for one kiosk; the context's HasNoKey()
    /// overrides the [Key] on unique_id, so no row is merged with another.
    /// </summary>
    public class V_LIST_DATA_TRANSACTION
    {
        [Key]
        public int unique_id { get; set; }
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
