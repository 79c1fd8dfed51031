/*
 * Maps a row of the dt_activities table to an object holding a transaction id, a module name, a
 * status, a remark and a creation time.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SignalBroker.Models
{
    [Table("dt_activities")]
    public class DT_ACTIVITY
    {
        
        [Column("id"), Key,Required]
        public int id { get; set; }

        [Column("transaction_id")]
        [MaxLength(50)]
        public string? transaction_id { get; set; }

        [Column("module")]
        [MaxLength(100)]

        public string? module { get; set; }
        [Column("status")]
        [MaxLength(50)]
        public string? status { get; set; }

        /// <summary>
        /// remark has no MaxLength, so these attributes put no cap on its length.
        /// </summary>
        [Column("remark")]
        public string? remark { get; set; }

        [Column("created_at")]
        public DateTime? created_at { get; set; }
    }
}
