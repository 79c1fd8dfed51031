using System;

namespace SignalBroker.ViewModels
{
    /// <summary>
    /// One event of a kiosk's timeline: id is the kiosk's id, transaction_type "Print", "Verification", "Add Paper" or "Refill Toner".
    /// </summary>
    public class DetailVerificationViewModel
    {
        public int id { get; set; }
        public string transaction_type { get; set; }
        public DateTime? transaction_date { get; set; }
    }
}
