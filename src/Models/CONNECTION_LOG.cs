/*
 * Maps a row of the connetions_logs table to an object holding a client key, a status text of up
 * to 20 characters and a creation time; every field but id may be null.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SignalBroker.Models
{
    [Table("connetions_logs")]
    public class CONNECTION_LOG
    {
        
        [Column("id"), Key, Required]
        public int id { get; set; }

        [Column("client_key")]
        [MaxLength(50)]
        public string? client_key { get; set; }

        [Column("status")]
        [MaxLength(20)]
        public string? status { get; set; }

        [Column("created_at")]
        public DateTime? created_at { get; set; }
    }
}
