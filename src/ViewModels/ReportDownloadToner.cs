/*
 * Holds one toner-refill row with everything but Id as text: place, life-span status, colour,
 * toner serial number, the user and the dates.
 */
namespace SignalBroker.ViewModels
{
    /// <summary>
    /// A row of the toner refill xlsx.
    /// </summary>
    public class ReportDownloadToner
    {
        public int Id { get; set; }
        public string Created_At { get; set; }
        public string Kd_Kiosk { get; set; }
        public string Province { get; set; }
        public string Location { get; set; }
        public string Address { get; set; }
        public string Toner_Life_Span_Status { get; set; }
        public string Color { get; set; }
        public string Serial_Number_Toner { get; set; }
        public string User { get; set; }
        public string Date { get; set; }
    }
}
