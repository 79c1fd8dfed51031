namespace SignalBroker.ViewModels
{
    /// <summary>
    /// Plain text to encrypt with the caller's own AES key.
    /// </summary>
    public class EncryptViewModel
    {
        public string key { get; set; }
        public string plain_text { get; set; }
    }
}
