using System;

namespace SignalBroker.ViewModels
{
    /// <summary>
    /// A toner refill; toner_life_span_status is the new cartridge's fill as a percentage text.
    /// </summary>
    public class TonerDetailViewModel
    {
        public string kd_kiosk { get; set; }
        public string province { get; set; }
        public string location { get; set; }
        public string address { get; set; }
        public string color { get; set; }
        public string serial_number_toner { get; set; }
        public int? toner_percentage { get; set; }
        public string toner_life_span_status { get; set; }
        public string pic { get; set; }
        public DateTime? created_date { get; set; }
        public string created_at_formatted { get; set; }
    }
}
