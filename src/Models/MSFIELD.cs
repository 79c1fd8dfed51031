/*
 * Maps a row of the msfield table to an object holding a key, a text, a value and a description,
 * all strings without a width limit, plus seq and status numbers.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SignalBroker.Models
{
    [Table("msfield")]
    public class MSFIELD
    {
        [Key]
        [Required]
        [Column("id")]
        public int id { get; set; }

        [Column("field_key")]
        public string? field_key { get; set; }

        [Column("field_text")]

        public string? field_text { get; set; }

        [Column("field_value")]

        public string? field_value { get; set; }

        [Column("description")]
        public string? description { get; set; }
        /// <summary>
        /// seq and status are nullable ints, so a row may lack either one.
        /// </summary>
        [Column("seq")]
        public int? seq { get; set; }
        [Column("status")]
        public int? status { get; set; }
    }
}
