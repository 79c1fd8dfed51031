namespace SignalBroker.ViewModels
{
    /// <summary>
    /// Answer of the kiosk reports: code "00" on success, "99" when there is no report, the page and its metadata.
    /// </summary>
    public class Result
    {
        public string code { get; set; }
        public string message { get; set; }
        public object data { get; set; }
        public object metadata { get; set; }
    }
}
