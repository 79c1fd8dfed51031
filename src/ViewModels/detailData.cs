namespace SignalBroker.ViewModels
{
    /// <summary>
    /// Form code, berkas number and year as sent to Veldavia; the names are the JSON names.
    /// </summary>
    public class detailData
    {
        public string KodeBlanko { get; set; }
        public string NoBerkas { get; set; }
        public string Tahun { get; set; }
    }
}
