namespace SignalBroker.ViewModels
{
    /// <summary>Availability question: a named request (or a task) and, for one file, its signal.</summary>
    public class ReportRequestStatusViewModel
    {
        public int requestID { get; set; }
        public long signalID { get; set; }
    }
}
