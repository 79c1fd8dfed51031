using System.Collections.Generic;
using SignalBroker.Models;

namespace SignalBroker.ViewModels
{
    /// <summary>
    /// A page of prints with its paging figures and the kiosk pick list.
    /// </summary>
    public class RptPrintVM
    {
        public PaginationMetadata paginationMetadata { get; set; }
        public List<KioskItem> kiosks { get; set; }
        public List<V_TRANSACTION> prints { get; set; }
    }
}
