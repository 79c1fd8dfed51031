namespace SignalBroker.ViewModels
{
    /// <summary>
    /// Outcome of a kiosk activity step: code 201 with its transaction id, or 404.
    /// </summary>
    public class ResponseActivities
    {
        public int code { get; set; }
        public bool status { get; set; }
        public string transaction_id { get; set; }
        public string message { get; set; }
    }
}
