namespace SignalBroker.ViewModels
{
    /// <summary>
    /// One page of a grid with the counts before and after its filters.
    /// </summary>
    public class DataSourceResult
    {
        public object data { get; set; }
        public int total { get; set; }
        public bool success { get; set; }
        public int filterMacthCount { get; set; }
        public string filterMessage { get; set; }
    }
}
