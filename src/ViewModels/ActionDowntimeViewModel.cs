namespace SignalBroker.ViewModels
{
    /// <summary>
    /// Body of a maintenance step on an open downtime ticket.
    /// </summary>
    public class ActionDowntimeViewModel
    {
        public string downtime_id { get; set; }
        public string client_id { get; set; }
        public string kd_kiosk { get; set; }
        public string enginer { get; set; }
        public string remark { get; set; }
    }
}
