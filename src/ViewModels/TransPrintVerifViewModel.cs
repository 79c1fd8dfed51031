namespace SignalBroker.ViewModels
{
    /// <summary>
    /// Prints and verifications of one month.
    /// </summary>
    public class TransPrintVerifViewModel
    {
        public string bulan { get; set; }
        public string tahun { get; set; }
        public int total_cetak { get; set; }
        public int total_verif { get; set; }
    }
}
