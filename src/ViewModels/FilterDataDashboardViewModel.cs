using System;

namespace SignalBroker.ViewModels
{
    /// <summary>
    /// Dashboard filter: ticket dates, both needed.
    /// </summary>
    public class FilterDataDashboardViewModel
    {
        public DateTime? tanggal_tiket_dari { get; set; }
        public DateTime? tanggal_tiket_sampai { get; set; }
    }
}
