namespace SignalBroker.ViewModels
{
    /// <summary>
    /// Paper loaded into a kiosk's printer and the blank-form numbers it carries; start_number
    /// is digits, a range "A-B" or a whole form code, depending on the refill.
    /// </summary>
    public class RefillPaperVM
    {
        public string kd_kiosk { get; set; }
        public int? gramation { get; set; }
        public int? amount_added { get; set; }
        public string start_kd_blangko { get; set; }
        public string end_kd_blangko { get; set; }
        public string start_char { get; set; }
        public string start_number { get; set; }
        public string end_char { get; set; }
        public string end_number { get; set; }
        public string created_by { get; set; }
    }
}
