using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SignalBroker.Models
{
    /// <summary>
    /// A reference value by code group, e.g. ANNUAL_KIOSK_START_DATE with a date as text; the
    /// newest created_date of a group counts.
    /// </summary>
    [Table("references")]
    public class REFERENCE
    {
        [Column("id"), Key, Required]
        public int id { get; set; }

        [Column("code_group")]
        [MaxLength(50)]
        public string code_group { get; set; }

        [Column("value")]
        [MaxLength(100)]
        public string value { get; set; }

        [Column("created_date")]
        public DateTime? created_date { get; set; }
    }
}
