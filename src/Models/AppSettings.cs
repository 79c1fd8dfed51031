namespace SignalBroker.Models
{
    /// <summary>
    /// Bound from the "AppSettings" section. HasKey is the AES key shared with the kiosks (16, 24
    /// or 32 bytes once trimmed); the Veldavia values reach the blank-form service.
    /// </summary>
    public class AppSettings
    {
        public string HasKey { get; set; }
        public string VeldaviaUrl { get; set; }
        public string VeldaviaUsername { get; set; }
        public string VeldaviaPassword { get; set; }
    }
}
