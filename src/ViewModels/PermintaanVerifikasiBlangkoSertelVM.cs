namespace SignalBroker.ViewModels
{
    /// <summary>
    /// Body of Veldavia's Kiosk/ResetStatusCetak: the form wrapped in "data".
    /// </summary>
    public class PermintaanVerifikasiBlangkoSertelVM
    {
        public detailData data { get; set; }
    }
}
