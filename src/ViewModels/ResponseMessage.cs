/*
 * Answers with a numeric code, a success flag and a message.
 */
namespace SignalBroker.ViewModels
{
    public class ResponseMessage
    {
        public int code { get; set; }
        public bool status { get; set; }
        public string message { get; set; }
    }
}
