namespace SignalBroker.ViewModels
{
    /// <summary>
    /// A paper replacement as posted, and one row of the paper grid.
    /// </summary>
    public class PaperViewModel
    {
        public int id { get; set; }
        public string downtime_id { get; set; }
        public string kd_kiosk { get; set; }
        public int? gramation { get; set; }
        public int? remaining_paper { get; set; }
        public int? amount_added { get; set; }
        public string start_kd_blangko { get; set; }
        public string end_kd_blangko { get; set; }
        public string created_by { get; set; }
        public string created_at_formatted { get; set; }
    }
}
