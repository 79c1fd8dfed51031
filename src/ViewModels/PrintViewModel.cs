namespace SignalBroker.ViewModels
{
    /// <summary>
    /// A kiosk's certificate print: the kiosk, form and certificate, and the person's e-KTP data.
    /// </summary>
    public class PrintViewModel
    {
        public string kd_kiosk { get; set; }
        public string no_blangko { get; set; }
        public string no_certificate { get; set; }
        public string nik { get; set; }
        public string nama { get; set; }
        public string jenis_kelamin { get; set; }
        public string tempat_lahir { get; set; }
        public string tanggal_lahir { get; set; }
        public string client_id { get; set; }
        public string print_id { get; set; }
        public string status_pencetak { get; set; }
        public string source_print { get; set; }
        public string jenis_cetak { get; set; }
    }
}
