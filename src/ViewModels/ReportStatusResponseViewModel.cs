/*
 * Tells whether every part of a named report can be downloaded.
 */
namespace SignalBroker.ViewModels
{
    public class ReportStatusResponseViewModel
    {
        public bool allAvailableForDownload { get; set; }
        public string reportName { get; set; }
    }
}
