namespace SignalBroker.ViewModels
{
    /// <summary>
    /// The transaction whose verification is closed.
    /// </summary>
    public class CloseVerifViewModel
    {
        public string transaction_id { get; set; }
    }
}
