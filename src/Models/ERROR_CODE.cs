/*
 * Maps a row of the error_code table to an object holding a code of up to 10 characters, a name,
 * unbounded description and solution text, and a category.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SignalBroker.Models
{
    [Table("error_code")]
    public class ERROR_CODE
    {
        
        [Column("id"), Key, Required]
        public int id { get; set; }

        /// <summary>
        /// parent_id is a nullable int like id, but no foreign-key attribute or navigation property
        /// links it to another row.
        /// </summary>
        [Column("parent_id")]
        public int? parent_id { get; set; }

        [Column("code")]
        [MaxLength(10)]
        public string? code { get; set; }

        [Column("name")]
        [MaxLength(100)]
        public string? name { get; set; }

        [Column("description")]
        public string? description { get; set; }

        [Column("solution")]
        public string? solution { get; set; }

        [Column("category")]
        [MaxLength(20)]
        public string? category { get; set; }

        [Column("created_at")]
        public DateTime? created_at { get; set; }
    }
}
