namespace SignalBroker.ViewModels
{
    /// <summary>
    /// Base64 cipher text to decrypt with the caller's own AES key.
    /// </summary>
    public class DecryptViewModel
    {
        public string key { get; set; }
        public string cipher_text { get; set; }
    }
}
