namespace SignalBroker.ViewModels
{
    /// <summary>
    /// Veldavia's reply to kiosk/CekLinkedBlanko and Kiosk/ResetStatusCetak.
    /// </summary>
    public class ResponsePermintaanVerifikasiVELDAVIA
    {
        public bool error { get; set; }
        public string message { get; set; }
    }
}
