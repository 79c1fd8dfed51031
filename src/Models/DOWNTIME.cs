/*
 * Maps a row of the downtime table to an object describing one downtime record. It holds
 * identifiers, free-text reason, impact, resolution and team, a status, and timestamps for start,
 * action, end, creation and closing. The text fields without MaxLength get no width limit from
 * these attributes.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SignalBroker.Models
{
    [Table("downtime")]
    public class DOWNTIME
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

        [Column("downtime_reason")]
        public string? downtime_reason { get; set; }

        [Column("system_impacted")]
        public string? system_impacted { get; set; }

        [Column("resolution")]
        public string? resolution { get; set; }

        [Column("responsible_team")]
        public string? responsible_team { get; set; }

        [Column("status")]
        [MaxLength(20)]
        public string? status { get; set; }

        /// <summary>
        /// created_date is a non-nullable DateOnly, so an object that never sets it carries
        /// DateOnly.MinValue rather than null.
        /// </summary>
        [Column("created_date")]
        public DateOnly created_date { get; set; }

        /// <summary>
        /// start_time, action_time and end_time are independent nullable values; nothing here
        /// enforces their order or requires end to follow start.
        /// </summary>
        [Column("start_time")]
        public DateTime? start_time { get; set; }

        [Column("action_time")]
        public DateTime? action_time { get; set; }

        [Column("end_time")]
        public DateTime? end_time { get; set; }

        [Column("enginer")]
        [MaxLength(100)]
        public string? enginer { get; set; }

        [Column("created_at")]
        public DateTime? created_at { get; set; }

        [Column("created_by")]
        [MaxLength(100)]
        public string? created_by { get; set; }

        [Column("closed_at")]
        public DateTime? closed_at { get; set; }

        [Column("closed_by")]
        [MaxLength(100)]
        public string? closed_by { get; set; }
    }
}
