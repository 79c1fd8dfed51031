namespace SignalBroker.ViewModels
{
    /// <summary>
    /// Body of a new downtime ticket for a kiosk.
    /// </summary>
    public class NewDowntimeViewModel
    {
        public string client_id { get; set; }
        public string kd_kiosk { get; set; }
        public string downtime_reason { get; set; }
        public string system_impacted { get; set; }
        public string created_by { get; set; }
    }
}
