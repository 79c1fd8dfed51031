namespace SignalBroker.ViewModels
{
    /// <summary>
    /// Outcome of a new downtime ticket: code 201 with its id, or 404.
    /// </summary>
    public class ResponseDowntime
    {
        public int code { get; set; }
        public bool status { get; set; }
        public string downtime_id { get; set; }
        public string message { get; set; }
    }
}
