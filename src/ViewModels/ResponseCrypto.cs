namespace SignalBroker.ViewModels
{
    /// <summary>
    /// Answer of the cryptography endpoints: the cipher text, or the decrypted QR data.
    /// </summary>
    public class ResponseCrypto
    {
        public int code { get; set; }
        public string message { get; set; }
        public string text { get; set; }
        public QRViewModel data { get; set; }
    }
}
