using System;

namespace SignalBroker.ViewModels
{
    /// <summary>A named report request in the list: id, file, progress and creation time.</summary>
    public class ReportViewModel
    {
        public int id { get; set; }
        public string fileName { get; set; }
        public int requestCount { get; set; }
        public int noOfRequestsStatus { get; set; }
        public DateTime createdAt { get; set; }
    }
}
