using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SignalBroker.Models
{
    /// <summary>
    /// One report download: who (name and username from the token) in which role, and when.
    /// </summary>
    [Table("download_details")]
    public class DOWNLOAD_DETAIL
    {
        [Column("id"), Key, Required]
        public int id { get; set; }

        [Column("name")]
        [MaxLength(100)]
        public string name { get; set; }

        [Column("username")]
        [MaxLength(100)]
        public string username { get; set; }

        [Column("role")]
        [MaxLength(20)]
        public string role { get; set; }

        [Column("created_at")]
        public DateTime? created_at { get; set; }
    }
}
