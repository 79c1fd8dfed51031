namespace SignalBroker.ViewModels
{
    /// <summary>
    /// The status set on every kiosk (1 active, 0 inactive), with the reason for the log.
    /// </summary>
    public class ActiveInactiveVMcs
    {
        public int? status { get; set; }
        public string remark { get; set; }
        public string created_by { get; set; }
    }
}
