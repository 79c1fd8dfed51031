/*
 * Maps a row of the cpu table to an object listing hardware and operating-system descriptions for
 * the kd_kiosk it names, each as free text of up to 100 characters. Every column besides id is
 * nullable, and only created_at gets a default value.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SignalBroker.Models
{
    [Table("cpu")]
    public class CPU
    {
        [Column("id"), Key, Required]
        public int id { get; set; }

        [Column("kd_kiosk")]
        [MaxLength(10)]
        public string? kd_kiosk { get; set; }

        [Column("processor")]
        [MaxLength(100)]
        public string? processor { get; set; }

        [Column("ram")]
        [MaxLength(100)]
        public string? ram { get; set; }

        [Column("vga")]
        [MaxLength(100)]
        public string? vga { get; set; }

        [Column("ssd")]
        [MaxLength(100)]
        public string? ssd { get; set; }

        [Column("hdd")]
        [MaxLength(100)]
        public string? hdd { get; set; }

        [Column("psu")]
        [MaxLength(100)]
        public string? psu { get; set; }

        [Column("networking")]
        [MaxLength(100)]
        public string? networking { get; set; }

        [Column("os")]
        [MaxLength(100)]
        public string? os { get; set; }

        [Column("status")]
        public int? status { get; set; }

        /// <summary>
        /// Filled from the local clock when the object is constructed, not when it is saved, and it
        /// is local time rather than UTC; a value assigned or loaded afterwards replaces it.
        /// </summary>
        [Column("created_at")]
        public DateTime? created_at { get; set; } = DateTime.Now;

        [Column("updated_at")]
        public DateTime? updated_at { get; set; }

        [Column("last_updated_at")]
        public DateTime? last_updated_at { get; set; }

        [Column("created_by")]
        [MaxLength(50)]
        public string? created_by { get; set; }
    }
}
