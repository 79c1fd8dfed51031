namespace SignalBroker.ViewModels
{
    /// <summary>
    /// A kiosk and a blank-form code to check.
    /// </summary>
    public class CheckBlangkoWm
    {
        public string kd_kiosk { get; set; }
        public string kd_blangko { get; set; }
    }
}
