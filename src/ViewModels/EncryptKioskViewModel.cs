namespace SignalBroker.ViewModels
{
    /// <summary>
    /// A kiosk client's e-KTP data to encrypt into a QR payload.
    /// </summary>
    public class EncryptKioskViewModel
    {
        public string client_id { get; set; }
        public EKTP plain_text { get; set; }
    }
}
