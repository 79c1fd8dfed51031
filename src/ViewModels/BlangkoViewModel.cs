namespace SignalBroker.ViewModels
{
    /// <summary>
    /// A row of a kiosk's blank-form table, with its status as text.
    /// </summary>
    public class BlangkoViewModel
    {
        public int id { get; set; }
        public string kd_kiosk { get; set; }
        public string kd_blangko { get; set; }
        public string status_text { get; set; }
    }
}
