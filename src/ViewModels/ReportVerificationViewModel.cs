/*
 * Holds one verification with its transaction id, pic and kiosk, the kiosk's client id and place,
 * and its time both as a nullable DateTime and as formatted text.
 */
using System;

namespace SignalBroker.ViewModels
{
    /// <summary>
    /// A verification with its kiosk's place.
    /// </summary>
    public class ReportVerificationViewModel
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
        public string created_at_formatted { get; set; }
    }
}
