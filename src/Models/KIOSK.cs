/*
 * Maps a row of the kiosk table to an object holding a kiosk's codes, serial and card fields,
 * version, branch and location data, status and audit times. kd_kiosk uses the 10-character width
 * found in every other model that carries it. client_id and branch_id match the 50 characters used
 * on CLIENT and BRANCH. No foreign-key attribute links any of these fields.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SignalBroker.Models
{
    [Table("kiosk")]
    public class KIOSK
    {
        
        [Column("id"), Key, Required]
        public int id { get; set; }

        [Column("kd_kiosk")]
        [MaxLength(10)]
        public string? kd_kiosk { get; set; }

        [Column("client_id")]
        [MaxLength(50)]
        public string? client_id { get; set; }

        [Column("sn_card_reader")]
        [MaxLength(50)]
        public string? sn_card_reader { get; set; }

        [Column("sn_sam_card")]
        [MaxLength(50)]
        public string? sn_sam_card { get; set; }

        [Column("serial_number")]
        [MaxLength(50)]
        public string? serial_number { get; set; }

        [Column("version")]
        [MaxLength(20)]
        public string? version { get; set; }

        [Column("branch_id")]
        [MaxLength(50)]
        public string? branch_id { get; set; }

        [Column("province")]
        [MaxLength(100)]

        public string? province { get; set; }
        [Column("location")]
        [MaxLength(100)]

        public string? location { get; set; }
        [Column("address")]

        public string? address { get; set; }

        /// <summary>
        /// Coordinates are text of up to 100 characters, twice the 50 allowed on BRANCH, and
        /// nothing checks that they are numbers.
        /// </summary>
        [Column("latitude")]
        [MaxLength(100)]
        public string? latitude { get; set; }

        [Column("longitude")]
        [MaxLength(100)]
        public string? longitude { get; set; }

        /// <summary>
        /// status is a nullable int separate from deleted_flag, so a row can hold any status while
        /// it is flagged.
        /// </summary>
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

        /// <summary>
        /// Soft delete: a kiosk with the flag set is left out of the kiosk lists.
        /// </summary>
        [Column("deleted_flag")]
        public bool deleted_flag { get; set; }
    }
}
