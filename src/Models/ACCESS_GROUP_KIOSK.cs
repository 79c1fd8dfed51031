using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SignalBroker.Models
{
    /// <summary>
    /// Gives a user (users.user_id) access to a kiosk; one row per pairing.
    /// </summary>
    [Table("access_group_kiosks")]
    public class ACCESS_GROUP_KIOSK
    {
        [Column("id"), Key, Required]
        public int id { get; set; }

        [Column("user_id")]
        [MaxLength(50)]
        public string user_id { get; set; }

        [Column("kd_kiosk")]
        [MaxLength(10)]
        public string kd_kiosk { get; set; }

        [Column("created_at")]
        public DateTime? created_at { get; set; }

        [Column("created_by")]
        public string created_by { get; set; }
    }
}
