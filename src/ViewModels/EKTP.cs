namespace SignalBroker.ViewModels
{
    /// <summary>
    /// e-KTP card data as a reader sends it.
    /// </summary>
    public class EKTP
    {
        public string nik { get; set; }
        public string nama { get; set; }
        public string jenis_kelamin { get; set; }
        public string tempat_lahir { get; set; }
        public string tanggal_lahir { get; set; }
    }
}
