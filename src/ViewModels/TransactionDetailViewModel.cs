using System;

namespace SignalBroker.ViewModels
{
    /// <summary>
    /// A print ("PRINT") or a verification ("VERIFY"); pic is the person printed for or verified.
    /// </summary>
    public class TransactionDetailViewModel
    {
        public string transaction_type { get; set; }
        public string transaction_id { get; set; }
        public string kd_kiosk { get; set; }
        public string no_blangko { get; set; }
        public string no_certificate { get; set; }
        public string pic { get; set; }
        public DateTime? created_date { get; set; }
    }
}
