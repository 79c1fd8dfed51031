namespace SignalBroker.ViewModels
{
    /// <summary>
    /// Availability of a blank-form code, as the Veldavia service answers it (kodeBlanko, status).
    /// </summary>
    public class RespBlangko
    {
        public string kodeBlanko { get; set; }
        public bool status { get; set; }
        public string message { get; set; }
    }
}
