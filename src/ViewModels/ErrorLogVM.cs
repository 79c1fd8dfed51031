using System.Collections.Generic;
using SignalBroker.Models;

namespace SignalBroker.ViewModels
{
    /// <summary>
    /// Reports/ErrorLog: open downtimes split into tamper and other, and downtimes per kiosk per month.
    /// </summary>
    public class ErrorLogVM
    {
        public List<DowntimeViewModel> tampers { get; set; }
        public List<DowntimeViewModel> notifications { get; set; }
        public List<V_FREQ_ERROR> freq_error { get; set; }
    }
}
