using System.Collections.Generic;
using SignalBroker.Models;

namespace SignalBroker.ViewModels
{
    /// <summary>
    /// A downtime ticket with its kiosk and its activity log.
    /// </summary>
    public class ActivityDowntimeViewModel
    {
        public DOWNTIME downtime { get; set; }
        public KIOSK kiosk { get; set; }
        public List<DT_DOWNTIME> activities { get; set; }
    }
}
