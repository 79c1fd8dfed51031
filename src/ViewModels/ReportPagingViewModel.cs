using System;
using System.Collections.Generic;

namespace SignalBroker.ViewModels
{
    /// <summary>
    /// Report request: period, kiosk and user scope, the DataTables paging (nested or flat), and the grid's sorts
    /// and filters.
    /// </summary>
    public class ReportPagingViewModel : DataTablePagingViewModel
    {
        public string user_id { get; set; }
        public string kd_kiosk { get; set; }
        public string jenis_cetak { get; set; }
        public DateTime? start_date { get; set; }
        public DateTime? end_date { get; set; }
        public DataTablePagingViewModel paging { get; set; }
        public string sorts { get; set; }
        public string search { get; set; }
        public filters<string> filters { get; set; }
        public Dictionary<string, string> filterSortDict { get; set; }
        public int page { get; set; }
        public int pageNo { get; set; }
        public int pageSize { get; set; }
        public int page_size { get; set; }
        public string key { get; set; }
        public string roles { get; set; }
        public string email { get; set; }
    }
}
