using System;

namespace SignalBroker.ViewModels
{
    /// <summary>
    /// Transaction report request: period, kiosk, DataTables paging (nested or flat) and page.
    /// </summary>
    public class DataTableTransPagingVM : DataTablePagingViewModel
    {
        public DateTime start_date { get; set; }
        public DateTime end_date { get; set; }
        public string kdkiosk { get; set; }
        public string kd_kiosk { get; set; }
        public string jenis_print { get; set; }
        public string search { get; set; }
        public DataTablePagingViewModel paging { get; set; }
        public int page { get; set; }
        public int page_size { get; set; }
        public string key { get; set; }
        public string transaction_type { get; set; }
    }
}
