namespace SignalBroker.ViewModels
{
    /// <summary>
    /// A blank-form code and its new place in the kiosk's queue.
    /// </summary>
    public class UpdateSeqItemViewModel
    {
        public string kd_blangko { get; set; }
        public int? seq { get; set; }
    }
}
