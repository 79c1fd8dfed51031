/*
 * Maps a row of the log_access table to an object recording one access: the user's identity,
 * email, role and branch, the login type, the endpoint reached and the time. Each identity field
 * is stored as its own text column rather than linked to another row, with its width set by
 * MaxLength.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SignalBroker.Models
{
    [Table("log_access")]
    public class LOG_ACCESS
    {
        
        [Column("id"), Key, Required]
        public int id { get; set; }

        [Column("user_id")]
        [MaxLength(50)]
        public string? user_id { get; set; }

        [Column("username")]
        [MaxLength(100)]
        public string? username { get; set; }

        [Column("email")]
        [MaxLength(100)]
        public string? email { get; set; }

        [Column("role")]
        [MaxLength(30)]
        public string? role { get; set; }

        [Column("branch_id")]
        [MaxLength(50)]
        public string? branch_id { get; set; }

        /// <summary>
        /// logintype and role are free text of up to 30 characters; no enum limits their values.
        /// </summary>
        [Column("logintype")]
        [MaxLength(30)]
        public string? logintype { get; set; }

        [Column("endpoint")]
        [MaxLength(200)]
        public string? endpoint { get; set; }

        [Column("created_at")]
        public DateTime? created_at { get; set; }
    }
}
