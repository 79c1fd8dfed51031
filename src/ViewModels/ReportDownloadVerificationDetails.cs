/*
 * Holds one verification row with every value but Id as text, using Provinsi where the other
 * report rows use Province.
 */
namespace SignalBroker.ViewModels
{
    /// <summary>
    /// A row of the kiosk verification xlsx.
    /// </summary>
    public class ReportDownloadVerificationDetails
    {
        public int Id { get; set; }
        public string Created_At { get; set; }
        public string User { get; set; }
        public string Kd_Kiosk { get; set; }
        public string ClientId { get; set; }
        public string Provinsi { get; set; }
        public string Location { get; set; }
        public string Address { get; set; }
        public string Date { get; set; }
    }
}
