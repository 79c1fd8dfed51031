/*
 * Maps a row of the branches table to an object, with column names, the id key and string widths
 * set by data-annotation attributes; every field except id may be null.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SignalBroker.Models
{
    [Table("branches")]
    public class BRANCH
    {
        
        [Column("id"), Key, Required]
        public int id { get; set; }

        [Column("branch_id")]
        [MaxLength(50)]
        public string? branch_id { get; set; }

        /// <summary>
        /// parent_id is text of the same width as branch_id, but no foreign-key attribute or
        /// navigation property links it to another row, so any hierarchy lives only in the stored
        /// values.
        /// </summary>
        [Column("parent_id")]
        [MaxLength(50)]
        public string? parent_id { get; set; }

        [Column("branch_type")]
        public int? branch_type { get; set; }

        [Column("branch_name")]
        [MaxLength(255)]
        public string? branch_name { get; set; }

        [Column("address")]
        public string? address { get; set; }

        /// <summary>
        /// Coordinates are kept as text up to 50 characters, so nothing here checks that they parse
        /// as numbers, and sorting on them compares characters rather than numeric values.
        /// </summary>
        [Column("latitude")]
        [MaxLength(50)]
        public string? latitude { get; set; }

        [Column("longitude")]
        [MaxLength(50)]
        public string? longitude { get; set; }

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
