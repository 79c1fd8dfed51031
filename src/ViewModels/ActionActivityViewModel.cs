namespace SignalBroker.ViewModels
{
    /// <summary>
    /// Body of a step in an open kiosk activity session.
    /// </summary>
    public class ActionActivityViewModel
    {
        public string transaction_id { get; set; }
        public string kd_kiosk { get; set; }
        public string status_activity { get; set; }
        public string module { get; set; }
        public string remark { get; set; }
    }
}
