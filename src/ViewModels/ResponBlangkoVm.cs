namespace SignalBroker.ViewModels
{
    /// <summary>
    /// An available blank form of a kiosk, in queue order.
    /// </summary>
    public class ResponBlangkoVm
    {
        public int id { get; set; }
        public string kd_kiosk { get; set; }
        public string kd_blangko { get; set; }
        public int? status { get; set; }
        public string description { get; set; }
    }
}
