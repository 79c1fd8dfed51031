using System;

namespace SignalBroker.ViewModels
{
    /// <summary>
    /// A paper refill; pic is the username of the user who made it.
    /// </summary>
    public class AddPaperDetailViewModel
    {
        public string kd_kiosk { get; set; }
        public string province { get; set; }
        public string location { get; set; }
        public string address { get; set; }
        public int? amount_added { get; set; }
        public int? remaining_paper { get; set; }
        public string pic { get; set; }
        public DateTime? created_date { get; set; }
        public string created_at_formatted { get; set; }
    }
}
