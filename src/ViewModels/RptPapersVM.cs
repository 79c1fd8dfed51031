using System.Collections.Generic;
using SignalBroker.Models;

namespace SignalBroker.ViewModels
{
    /// <summary>
    /// Paper left per kiosk and the paper refills.
    /// </summary>
    public class RptPapersVM
    {
        public List<V_PRINTER> printers { get; set; }
        public List<V_CHANGE_PAPER> change_papers { get; set; }
    }
}
