/*
 * Pairs a success flag with a message; the constructor sets both, and both stay settable
 * afterward.
 */
namespace SignalBroker.ViewModels
{
    public class CommonResponse
    {
        public CommonResponse(bool status, string message)
        {
            this.status = status;
            this.message = message;
        }

        public bool status { get; set; }
        public string message { get; set; }
    }
}
