namespace SignalBroker.ViewModels
{
    /// <summary>
    /// A verification recorded by a kiosk: the kiosk, its client and the person's e-KTP data.
    /// </summary>
    public class VerificationViewModel
    {
        public string kd_kiosk { get; set; }
        public string client_id { get; set; }
        public string nik { get; set; }
        public string nama { get; set; }
        public string jenis_kelamin { get; set; }
        public string tempat_lahir { get; set; }
        public string tanggal_lahir { get; set; }
    }
}
