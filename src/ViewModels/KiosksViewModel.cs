/*
 * Holds one kiosk as plain properties: code, serial number, place, branch, a nullable numeric
 * status and its display text, which this class does not derive from the number.
 */
namespace SignalBroker.ViewModels
{
    /// <summary>
    /// One row of the kiosk grid.
    /// </summary>
    public class KiosksViewModel
    {
        public int id { get; set; }
        public string kd_kiosk { get; set; }
        public string serial_number { get; set; }
        public string location { get; set; }
        public string address { get; set; }
        public string province { get; set; }
        public string branch_id { get; set; }
        public int? status { get; set; }
        public string status_text { get; set; }
    }
}
