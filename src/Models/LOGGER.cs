/*
 * Maps a row of the loggers table to an object recording a client id, a module and a message, and
 * when and by whom the entry was written.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SignalBroker.Models
{
    [Table("loggers")]
    public class LOGGER
    {
        
        [Column("id"), Key, Required]
        public int id { get; set; }

        [Column("client_id")]
        [MaxLength(50)]

        public string? client_id { get; set; }
        /// <summary>
        /// module and message have no MaxLength, unlike client_id and created_by, so their length
        /// is not capped here.
        /// </summary>
        [Column("module")]

        public string? module { get; set; }
        [Column("message")]

        public string? message { get; set; }
        [Column("created_at")]

        public DateTime? created_at { get; set; }
        [Column("created_by")]
        [MaxLength(50)]

        public string? created_by { get; set; }
    }
}
