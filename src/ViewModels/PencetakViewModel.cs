namespace SignalBroker.ViewModels
{
    /// <summary>
    /// The person's data stored encrypted with a print or verification; read back as QRViewModel.
    /// </summary>
    public class PencetakViewModel
    {
        public string nik { get; set; }
        public string nama { get; set; }
        public string jenis_kelamin { get; set; }
        public string tempat_lahir { get; set; }
        public string tanggal_lahir { get; set; }
    }
}
