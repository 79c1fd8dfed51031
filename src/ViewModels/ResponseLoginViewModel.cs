/*
 * Answers a login with a numeric code and flag, the user's id, name and role, a message and the
 * token.
 */
namespace SignalBroker.ViewModels
{
    public class ResponseLoginViewModel
    {
        public int code { get; set; }
        public bool status { get; set; }
        public string user_id { get; set; }
        public string username { get; set; }
        public string role { get; set; }
        public string message { get; set; }
        public string token { get; set; }
    }
}
