/*
 * Maps a row of the dt_downtime table to an object carrying downtime_id, client_id and kd_kiosk at
 * the same widths as DOWNTIME, plus a status, pic and an unbounded remark.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SignalBroker.Models
{
    [Table("dt_downtime")]
    public class DT_DOWNTIME
    {
        
        [Column("id"), Key, Required]
        public int id { get; set; }

        [Column("downtime_id")]
        [MaxLength(10)]
        public string? downtime_id { get; set; }

        [Column("client_id")]
        [MaxLength(50)]
        public string? client_id { get; set; }

        [Column("kd_kiosk")]
        [MaxLength(10)]
        public string? kd_kiosk { get; set; }

        [Column("status")]
        [MaxLength(20)]
        public string? status { get; set; }

        [Column("pic")]
        [MaxLength(100)]
        public string? pic { get; set; }

        [Column("remark")]
        public string? remark { get; set; }

        /// <summary>
        /// Set from the local clock at construction, so even an unsaved object already has a time;
        /// a loaded or assigned value overrides it.
        /// </summary>
        [Column("created_at")]
        public DateTime? created_at { get; set; } = DateTime.Now;
    }
}
