/*
 * Carries the email and password that a login request sends.
 */
namespace SignalBroker.ViewModels
{
    public class LoginViewModel
    {
        public string email { get; set; }
        public string password { get; set; }
    }
}
