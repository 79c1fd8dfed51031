namespace SignalBroker.ViewModels
{
    /// <summary>
    /// Report filter: str1..str3 as each report names them, dates as yyyy-MM-dd text, 1-based page.
    /// </summary>
    public class PaginationFilter
    {
        public string str1 { get; set; }
        public string str2 { get; set; }
        public string str3 { get; set; }
        public string start_date { get; set; }
        public string end_date { get; set; }
        public int page_number { get; set; }
        public int page_size { get; set; }
    }
}
