/*
 * Names the report to fetch by a long signalID.
 */
namespace SignalBroker.ViewModels
{
    public class ReportDownloadRequestViewModel
    {
        public long signalID { get; set; }
    }
}
