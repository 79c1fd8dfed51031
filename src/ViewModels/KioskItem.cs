namespace SignalBroker.ViewModels
{
    /// <summary>
    /// One entry of a kiosk pick list.
    /// </summary>
    public class KioskItem
    {
        public string value { get; set; }
        public string text { get; set; }
    }
}
