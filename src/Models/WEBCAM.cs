/*
 * Entity for the webcam table. Each row describes a device at a kd_kiosk: its name, port and specs
 * as short strings, a nullable status and audit fields, each pinned to a column.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace SignalBroker.Models
{
    [Table("webcam")]
    public class WEBCAM
    {
        [Key]
        [Required]
        [Column("id")]
        public int id { get; set; }
        /// <summary>
        /// kd_kiosk is capped at 10 characters, the same cap used in utilization and verifications.
        /// </summary>
        [Column("kd_kiosk")]
        [MaxLength(10)]
        public string kd_kiosk { get; set; }
        [Column("device_name")]
        [MaxLength(50)]
        public string device_name { get; set; }
        [Column("port")]
        [MaxLength(30)]
        public string port { get; set; }
        [Column("max_resolution")]
        [MaxLength(30)]
        public string max_resolution { get; set; }
        [Column("focus_type")]
        [MaxLength(30)]
        public string focus_type { get; set; }
        [Column("lens_technology")]
        [MaxLength(30)]
        public string lens_technology { get; set; }
        [Column("built_in_mic")]
        [MaxLength(30)]
        public string built_in_mic { get; set; }
        [Column("fov")]
        [MaxLength(10)]
        public string fov { get; set; }
        [Column("status")]
        public Int32? status { get; set; }
        /// <summary>
        /// New objects get the local DateTime.Now, while updated_at and last_updated_at have no
        /// default and start null.
        /// </summary>
        [Column("created_at")]
        public DateTime? created_at { get; set; } = DateTime.Now;
        [Column("updated_at")]
        public DateTime? updated_at { get; set; }
        [Column("last_updated_at")]
        public DateTime? last_updated_at { get; set; }
        /// <summary>
        /// created_by has no MaxLength here, unlike the same column in UTILIZATION, which caps it
        /// at 50.
        /// </summary>
        [Column("created_by")]
        public String? created_by { get; set; }

    }
}
