/*
 * Holds two shapes. V_VERIFICATION carries a transaction_id, pic, kiosk, client, location text and
 * creation time. V_Verification holds client_id with service_id and office_type.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace SignalBroker.Models
{
    public class V_VERIFICATION
    {
        public int id { get; set; }
        public string transaction_id { get; set; }
        public string pic { get; set; }
        public string kd_kiosk { get; set; }
        public string client_id { get; set; }
        public string province { get; set; }
        public string location { get; set; }
        public string address { get; set; }
        public DateTime? created_at { get; set; }

    }

    /// <summary>
    /// Row of the v_verification view, read by raw SQL only.
    /// </summary>
    public class V_Verification
    {
        /// <summary>
        /// The two class names differ only in letter case, so code must refer to the intended one
        /// by its exact name.
        /// </summary>
        public string client_id { get; set; }
        public string service_id { get; set; }
        public string office_type { get; set; }
    }
}
