/*
 * Holds one printer-level row with dates already as text and paper and toner counts as plain ints,
 * so a reading that is null in PrinterDetailViewModel has to become a number here.
 */
namespace SignalBroker.ViewModels
{
    /// <summary>
    /// A row of the printer xlsx.
    /// </summary>
    public class ReportDownloadPrinter
    {
        public int Id { get; set; }
        public string Created_At { get; set; }
        public string Kd_Kiosk { get; set; }
        public string Province { get; set; }
        public string Location { get; set; }
        public string Address { get; set; }
        public int Papers_Qty { get; set; }
        public int Toner_Cyan { get; set; }
        public int Toner_Magenta { get; set; }
        public int Toner_Yellow { get; set; }
        public int Toner_Black { get; set; }
        public string Date { get; set; }
    }
}
