/*
 * Maps v_transaction by name. Each row joins a transaction and its kiosk location text with print
 * details and a creation time.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace SignalBroker.Models
{
    [Table("v_transaction")]
    public class V_TRANSACTION
    {
        public int id { get; set; }
        public string transaction_id { get; set; }
        public string kd_kiosk { get; set; }
        public string client_id { get; set; }
        public string province { get; set; }
        public string location { get; set; }
        public string address { get; set; }
        /// <summary>
        /// The print fields are plain strings with no length limits set here, and any of them may
        /// be null.
        /// </summary>
        public string print_id { get; set; }
        public string no_certificate { get; set; }
        public string no_blangko { get; set; }
        public string source_print { get; set; }
        public string nama_pencetak { get; set; }
        public DateTime? created_at { get; set; }
    }
}
