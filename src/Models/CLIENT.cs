/*
 * Maps a row of the clients table to an object holding a client's identity, grouping, connection
 * and network fields alongside audit timestamps. Column names come from the Column attributes
 * rather than the property names, and MaxLength sets each text width used by schema mapping and
 * validation. Every property except id is nullable.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SignalBroker.Models
{
    [Table("clients")]
    public class CLIENT
    {
        
        [Column("id"), Key, Required]
        public int id { get; set; }

        /// <summary>
        /// branch_id has the same 50-character width as BRANCH.branch_id, but no foreign-key
        /// attribute links the two, so they match only by stored value.
        /// </summary>
        [Column("branch_id")]
        [MaxLength(50)]
        public string? branch_id { get; set; }

        [Column("client_id")]
        [MaxLength(50)]
        public string? client_id { get; set; }

        [Column("client_name")]
        [MaxLength(100)]
        public string? client_name { get; set; }

        [Column("client_type")]
        [MaxLength(20)]
        public string? client_type { get; set; }

        [Column("group_id")]
        [MaxLength(20)]
        public string? group_id { get; set; }

        [Column("client_mode")]
        [MaxLength(20)]
        public string? client_mode { get; set; }

        /// <summary>
        /// connection_id and connection_status are plain text; no enum or range limits which status
        /// strings can be stored.
        /// </summary>
        [Column("connection_id")]
        [MaxLength(50)]
        public string? connection_id { get; set; }

        [Column("connection_status")]
        [MaxLength(20)]
        public string? connection_status { get; set; }

        /// <summary>
        /// Forty-five characters hold any IPv6 text form without zone, an embedded IPv4 included;
        /// thirty (mac_address) hold a colon-separated MAC.
        /// </summary>
        [Column("ip_address")]
        [MaxLength(45)]
        public string? ip_address { get; set; }

        [Column("mac_address")]
        [MaxLength(30)]
        public string? mac_address { get; set; }

        [Column("apiurl")]
        [MaxLength(100)]
        public string? apiurl { get; set; }

        [Column("status")]
        public int? status { get; set; }

        [Column("created_at")]
        public DateTime? created_at { get; set; }

        [Column("updated_at")]
        public DateTime? updated_at { get; set; }

        [Column("last_updated_at")]
        public DateTime? last_updated_at { get; set; }

        [Column("created_by")]
        [MaxLength(50)]
        public string? created_by { get; set; }
    }
}
