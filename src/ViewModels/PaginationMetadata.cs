namespace SignalBroker.ViewModels
{
    /// <summary>
    /// Paging figures of one page.
    /// </summary>
    public class PaginationMetadata
    {
        public int total_pages { get; set; }
        public int current_page { get; set; }
        public int total_count { get; set; }
        public int page_size { get; set; }
    }
}
