using System.Collections.Generic;
using SignalBroker.Models;

namespace SignalBroker.ViewModels
{
    /// <summary>
    /// Print and verification totals, and the per kiosk per month list.
    /// </summary>
    public class TotalTransactionVM
    {
        public V_TOT_TRANSACTION tot_transaction { get; set; }
        public List<V_LIST_TRANSACTION> list_transaction { get; set; }
    }
}
