/*
 * Maps a row of the group_users table to an object pairing a user_id with a kd_kiosk, plus the
 * creation time and creator.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SignalBroker.Models
{
    [Table("group_users")]
    public class GROUP_USER
    {
        [Column("id"), Key, Required]
        public int id { get; set; }

        [Column("user_id")]
        [MaxLength(50)]
        public string? user_id { get; set; }

        [Column("kd_kiosk")]
        [MaxLength(10)]
        public string? kd_kiosk { get; set; }

        [Column("created_at")]
        public DateTime? created_at { get; set; }

        /// <summary>
        /// Unlike created_by in the other models, this one has no MaxLength.
        /// </summary>
        [Column("created_by")]
        public string? created_by { get; set; }
    }
}
