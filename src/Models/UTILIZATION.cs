/*
 * Entity for the utilization table: one row of whole-number cpu, ram, disk and network readings
 * for a kd_kiosk, plus status strings for its devices and links and audit timestamps. The
 * attributes pin each property to its column name and cap string lengths.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace SignalBroker.Models
{
    [Table("utilization")]
    public class UTILIZATION
    {
        /// <summary>
        /// A non-nullable int, so a new unsaved object holds 0 here until a value is assigned.
        /// </summary>
        [Key]
        [Required]
        [Column("id")]
        public int id { get; set; }
        /// <summary>
        /// kd_kiosk is capped at 10 characters, the same cap used in the verifications and webcam
        /// tables.
        /// </summary>
        [Column("kd_kiosk")]
        [MaxLength(10)]
        public string kd_kiosk { get; set; }
        [Column("cpu")]
        public int cpu { get; set; }
        [Column("ram")]
        public int ram { get; set; }
        [Column("disk")]
        public int disk { get; set; }
        [Column("network")]
        public int network { get; set; }
        /// <summary>
        /// Status columns are free text of up to 20 characters, and no set of allowed values is
        /// defined here.
        /// </summary>
        [Column("status_webcam")]
        [MaxLength(20)]
        public string status_webcam { get; set; }
        [Column("status_camera_ocr")]
        [MaxLength(20)]
        public string status_camera_ocr { get; set; }
        [Column("status_ektp_reader")]
        [MaxLength(20)]
        public string status_ektp_reader { get; set; }
        [Column("api_connetcion")]
        [MaxLength(20)]
        public string api_connetcion { get; set; }
        [Column("bandwith_internet")]
        [MaxLength(20)]
        public string bandwith_internet { get; set; }
        [Column("created_at")]
        public DateTime? created_at { get; set; }
        [Column("updated_at")]
        public DateTime? updated_at { get; set; }
        [Column("last_updated_at")]
        public DateTime? last_updated_at { get; set; }
        [Column("created_by")]
        [MaxLength(50)]
        public string created_by { get; set; }

    }
}
