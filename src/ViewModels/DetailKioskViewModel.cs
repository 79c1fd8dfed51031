namespace SignalBroker.ViewModels
{
    /// <summary>
    /// Number of kiosks in one status, with its colour.
    /// </summary>
    public class DetailKioskViewModel
    {
        public string status_kiosk { get; set; }
        public string color { get; set; }
        public int total { get; set; }
    }
}
