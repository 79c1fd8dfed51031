/*
 * Holds one paper-refill row with dates as text; Amount_Added and Remaining_Paper are plain ints,
 * so a missing figure shows as 0, not blank.
 */
namespace SignalBroker.ViewModels
{
    /// <summary>
    /// A row of the paper refill xlsx.
    /// </summary>
    public class ReportDownloadAddPaper
    {
        public int Id { get; set; }
        public string Created_At { get; set; }
        public string Kd_Kiosk { get; set; }
        public string Province { get; set; }
        public string Location { get; set; }
        public string Address { get; set; }
        public int Amount_Added { get; set; }
        public int Remaining_Paper { get; set; }
        public string User { get; set; }
        public string Date { get; set; }
    }
}
