namespace SignalBroker.ViewModels
{
    /// <summary>
    /// DataTables paging request with the caller's login, used to scope the kiosks a user sees.
    /// </summary>
    public class DataTablePagingByRoleViewModel : DataTablePagingViewModel
    {
        public string user_id { get; set; }
        public string loginType { get; set; }
        public string userId { get; set; }
        public string emailUser { get; set; }
        public string status { get; set; }
        public string location { get; set; }
    }
}
