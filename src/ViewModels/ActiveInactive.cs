namespace SignalBroker.ViewModels
{
    /// <summary>
    /// The kiosk whose status is toggled.
    /// </summary>
    public class ActiveInactive
    {
        public string kd_kiosk { get; set; }
    }
}
