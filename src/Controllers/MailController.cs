/*
 * Sends a fixed HTML test message over SMTP on port 587 with SSL. The sender, recipient, subject
 * and body are all written into the code. The sender account authenticates with a password read
 * from configuration. Success returns 200 with no body, and any exception returns 500 with its
 * message.
 */
namespace SignalBroker.Controllers
{
    using System;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.EntityFrameworkCore;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Http;
    using SignalBroker.Models;
    using Microsoft.Extensions.Options;
    using System.Net.Mail;
    using System.Net;
    using System.Text;

    [Route("svc/[controller]")]
    [ApiController]
    public class MailController : ControllerBase
    {
        private readonly SignalDataContext _context;
        private readonly AppSettings _options;
        /// <summary>
        /// Configuration is read on each request to fetch the SMTP password.
        /// </summary>
        private readonly IConfiguration _config;
       
        public MailController(SignalDataContext context,IOptions<AppSettings> options, IConfiguration config)
        {
            this._context = context;
            _options = options.Value;
            _config = config;
        }

        //GET : svc/Mail/MailEVVEVIK3
        [HttpGet("MailEVVEVIK3")]
        public async Task<ActionResult> MailEVVEVIK3()
        {
            try
            {
                string subject = "Test Mail Kiosk";

                var client = new SmtpClient("mail.kiosk-mailer.example",587);
                client.EnableSsl = true;
                // With default credentials off, the client sends the NetworkCredential set on the
                // next line instead of the process identity.
                client.UseDefaultCredentials = false;
                // If the key MailSettings:test_mail_password is absent, the configuration indexer
                // yields null as the password.
                client.Credentials = new NetworkCredential("system@kiosk-mailer.example", _config["MailSettings:test_mail_password"]);

                var mailMessage = new MailMessage();
                mailMessage.From = new MailAddress("system@kiosk-mailer.example");
                mailMessage.To.Add(new MailAddress("recipient@mail-recipient.example"));
                mailMessage.Subject = subject;
                // This flag makes mail clients render the tags built below as HTML.
                mailMessage.IsBodyHtml = true;
                StringBuilder mailBody = new StringBuilder();
                mailBody.AppendFormat("<h1>User Registered</h1>");
                mailBody.AppendFormat("<br />");
                mailBody.AppendFormat("<p>Thank you For Registering account</p>");
                mailMessage.Body = mailBody.ToString();
                // Send is synchronous, so the request waits for the SMTP exchange to finish even
                // though the action is async.
                client.Send(mailMessage);
                return Ok();
            }
            catch(Exception ex)
            {
                return StatusCode(500, ex.Message);
            }
        }
    }
}
