namespace SignalBroker.ViewModels
{
    /// <summary>
    /// Form code, berkas number and year whose print status Veldavia resets.
    /// </summary>
    public class ResetUlangCetakViewModel
    {
        public string kd_blangko { get; set; }
        public string no_berkas { get; set; }
        public string tahun { get; set; }
    }
}
