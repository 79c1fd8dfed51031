namespace SignalBroker.ViewModels
{
    /// <summary>
    /// Packs the paging figures of a report page into its PaginationMetadata.
    /// </summary>
    public class PagingHeaders
    {
        public PaginationMetadata Create(int totalPages, int currentPage, int totalCount, int pageSize)
        {
            return new PaginationMetadata { total_pages = totalPages, current_page = currentPage, total_count = totalCount, page_size = pageSize };
        }
    }
}
