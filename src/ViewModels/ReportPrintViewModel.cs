using System;

namespace SignalBroker.ViewModels
{
    /// <summary>
    /// One row of the print report: the latest print of a form joined to its kiosk.
    /// </summary>
    public class ReportPrintViewModel
    {
        public int id { get; set; }
        public string transaction_id { get; set; }
        public string kd_kiosk { get; set; }
        public string client_id { get; set; }
        public string province { get; set; }
        public string location { get; set; }
        public string address { get; set; }
        public DateTime? created_at { get; set; }
        public string print_id { get; set; }
        public string no_certificate { get; set; }
        public string no_blangko { get; set; }
        public string nama_pencetak { get; set; }
        public string source_print { get; set; }
        public string jenis_cetak { get; set; }
        public string created_at_formatted { get; set; }
    }
}
