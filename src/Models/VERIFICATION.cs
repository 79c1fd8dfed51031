/*
 * Entity for the verifications table. Each row ties a transaction_id to a branch, kiosk and
 * client, with a source, a pic, a cipher_text payload, a nullable status and created and closed
 * times.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace SignalBroker.Models
{
    [Table("verifications")]
    public class VERIFICATION
    {
        [Key]
        [Required]
        [Column("id")]
        public int id { get; set; }
        [Column("transaction_id")]
        [MaxLength(50)]
        public string transaction_id { get; set; }
        [Column("branch_id")]
        [MaxLength(50)]
        public string branch_id { get; set; }
        [Column("kd_kiosk")]
        [MaxLength(10)]
        public string kd_kiosk { get; set; }
        [Column("client_id")]
        [MaxLength(50)]
        public string client_id { get; set; }
        [Column("source")]
        [MaxLength(20)]
        public string source { get; set; }
        [Column("pic")]
        [MaxLength(100)]
        public string pic { get; set; }
        /// <summary>
        /// cipher_text has no MaxLength, so unlike the other strings no length limit is set for it
        /// here.
        /// </summary>
        [Column("cipher_text")]
        public string cipher_text { get; set; }
        [Column("status")]
        public Int32? status { get; set; }
        /// <summary>
        /// Both timestamps are nullable and have no default, so a new object leaves them null.
        /// </summary>
        [Column("created_at")]
        public DateTime? created_at { get; set; }
        [Column("closed_at")]
        public DateTime? closed_at { get; set; }

    }
}
