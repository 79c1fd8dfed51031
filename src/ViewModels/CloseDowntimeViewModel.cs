namespace SignalBroker.ViewModels
{
    /// <summary>
    /// Body that closes an open downtime ticket.
    /// </summary>
    public class CloseDowntimeViewModel
    {
        public string downtime_id { get; set; }
        public string client_id { get; set; }
        public string kd_kiosk { get; set; }
        public string enginer { get; set; }
        public string remark { get; set; }
    }
}
