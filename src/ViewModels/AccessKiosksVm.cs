using System;

namespace SignalBroker.ViewModels
{
    /// <summary>
    /// A kiosk a user or branch may see. The lists fill one of three shapes: the access row
    /// (id .. created_by), the kiosk with its branch (kiosks .. branchNameKers), or the short
    /// key form (KIOSK_ID, KIOSK_KEY, SSID).
    /// </summary>
    public class AccessKiosksVm
    {
        public int id { get; set; }
        public string user_id { get; set; }
        public string kd_kiosk { get; set; }
        public string province { get; set; }
        public string location { get; set; }
        public string address { get; set; }
        public DateTime? created_at { get; set; }
        public string created_by { get; set; }
        public int kiosks { get; set; }
        public string kiosksDesc { get; set; }
        public string branchIdKers { get; set; }
        public string branchNameKers { get; set; }
        public string KIOSK_ID { get; set; }
        public int KIOSK_KEY { get; set; }
        public string SSID { get; set; }
    }
}
