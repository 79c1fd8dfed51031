/*
 * Maps one row of the blangkos table to an object through data-annotation attributes. Each
 * property names its column, id is the key, and MaxLength caps string widths for schema mapping
 * and validation. Every property but id is nullable, so a row may leave any of them empty.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SignalBroker.Models
{
    [Table("blangkos")]
    public class BLANGKO
    {
        
        [Column("id"), Key, Required]
        public int id { get; set; }

        [Column("seq")]
        public int? seq { get; set; }

        [Column("kd_kiosk")]
        [MaxLength(10)]
        public string? kd_kiosk { get; set; }

        [Column("kd_blangko")]
        [MaxLength(20)]
        public string? kd_blangko { get; set; }

        [Column("status")]
        public int? status { get; set; }

        [Column("description")]
        [MaxLength(255)]
        public string? description { get; set; }

        [Column("created_at")]
        public DateTime? created_at { get; set; }

        [Column("created_by")]
        [MaxLength(50)]
        public string? created_by { get; set; }

        /// <summary>
        /// used_at and used_by are separate nullable columns, and nothing here ties them together,
        /// so one can be set without the other.
        /// </summary>
        [Column("used_at")]
        public DateTime? used_at { get; set; }

        [Column("used_by")]
        [MaxLength(50)]
        public string? used_by { get; set; }

        [Column("updated_at")]
        public DateTime? updated_at { get; set; }

        [Column("updated_by")]
        [MaxLength(50)]
        public string? updated_by { get; set; }
    }
}
