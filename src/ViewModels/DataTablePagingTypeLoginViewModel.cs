namespace SignalBroker.ViewModels
{
    /// <summary>
    /// DataTables paging request with the caller's login; kantorId is the branch of an "sso" login.
    /// </summary>
    public class DataTablePagingTypeLoginViewModel : DataTablePagingViewModel
    {
        public string loginType { get; set; }
        public string kantorId { get; set; }
        public string userId { get; set; }
        public string emailUser { get; set; }
    }
}
