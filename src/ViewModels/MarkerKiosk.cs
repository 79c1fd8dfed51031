using System;

namespace SignalBroker.ViewModels
{
    /// <summary>
    /// A kiosk on the map, with a downtime's reason and status where it has one.
    /// </summary>
    public class MarkerKiosk
    {
        public int id { get; set; }
        public string kd_kiosk { get; set; }
        public string client_id { get; set; }
        public string province { get; set; }
        public string location { get; set; }
        public string address { get; set; }
        public string latitude { get; set; }
        public string longitude { get; set; }
        public string downtime_reason { get; set; }
        public string status { get; set; }
        public DateTime? created_at { get; set; }
    }
}
