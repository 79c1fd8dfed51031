namespace SignalBroker.ViewModels
{
    /// <summary>
    /// A QR payload read by a kiosk client, to decrypt.
    /// </summary>
    public class DecryptKioskViewModel
    {
        public string client_id { get; set; }
        public string cipher_text { get; set; }
    }
}
