namespace SignalBroker.ViewModels
{
    /// <summary>
    /// A registered client as announced to the hub's listeners.
    /// </summary>
    public class ClientViewModel
    {
        public string branch_id { get; set; }
        public string client_id { get; set; }
        public string client_name { get; set; }
        public string group_id { get; set; }
        public string client_type { get; set; }
        public string client_mode { get; set; }
        public string connection_id { get; set; }
        public int? status { get; set; }
    }
}
