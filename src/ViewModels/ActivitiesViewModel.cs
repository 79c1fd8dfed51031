using System.Collections.Generic;
using SignalBroker.Models;

namespace SignalBroker.ViewModels
{
    /// <summary>
    /// A kiosk activity session with its steps.
    /// </summary>
    public class ActivitiesViewModel
    {
        public ACTIVITY activity { get; set; }
        public List<DT_ACTIVITY> dt_activities { get; set; }
    }
}
