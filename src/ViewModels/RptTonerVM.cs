using System.Collections.Generic;
using SignalBroker.Models;

namespace SignalBroker.ViewModels
{
    /// <summary>
    /// Toner levels per kiosk and the toner refills.
    /// </summary>
    public class RptTonerVM
    {
        public List<V_PRINTER> printers { get; set; }
        public List<V_REFILL_TONER> refill_toners { get; set; }
    }
}
