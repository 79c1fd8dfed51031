using System.Collections.Generic;

namespace SignalBroker.ViewModels
{
    /// <summary>
    /// Map markers and open downtimes.
    /// </summary>
    public class DashboardViewModel
    {
        public List<MarkerKiosk> kiosks { get; set; }
        public List<DowntimeViewModel> downtimes { get; set; }
    }
}
