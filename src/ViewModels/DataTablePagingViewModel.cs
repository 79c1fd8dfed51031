namespace SignalBroker.ViewModels
{
    /// <summary>
    /// DataTables paging request: search text, sort column and direction, window and draw counter.
    /// </summary>
    public class DataTablePagingViewModel
    {
        public string searchValue { get; set; }
        public string sortColumn { get; set; }
        public string sortDirection { get; set; }
        public bool? getAllData { get; set; }
        public int start { get; set; }
        public int length { get; set; }
        public int draw { get; set; }
    }
}
