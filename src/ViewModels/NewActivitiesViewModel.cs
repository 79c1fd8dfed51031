namespace SignalBroker.ViewModels
{
    /// <summary>
    /// Body that opens a kiosk activity session.
    /// </summary>
    public class NewActivitiesViewModel
    {
        public string client_id { get; set; }
        public string kd_kiosk { get; set; }
    }
}
