/*
 * Maps a row of the connetions table, spelled as in the Table attribute, to an object recording a
 * client key, a connection id, network addresses and a creation time.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SignalBroker.Models
{
    [Table("connetions")]
    public class CONNECTION
    {
        
        [Column("id"), Key, Required]
        public int id { get; set; }

        [Column("client_key")]
        [MaxLength(50)]
        public string? client_key { get; set; }

        [Column("connection_id")]
        [MaxLength(50)]
        public string? connection_id { get; set; }

        /// <summary>
        /// The limit here is 30 characters, narrower than the 45 allowed on CLIENT.ip_address.
        /// </summary>
        [Column("ip_address")]
        [MaxLength(30)]
        public string? ip_address { get; set; }

        [Column("mac_address")]
        [MaxLength(30)]
        public string? mac_address { get; set; }

        [Column("created_at")]
        public DateTime? created_at { get; set; }
    }
}
