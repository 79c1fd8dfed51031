/*
 * Builds one downtime ticket email and sends it through SMTP settings read from the MailSettings
 * configuration section. Server, port, SSL flag and login come from configuration, every PIC's
 * address goes into the To list with an optional BCC, and the HTML body is filled from the
 * downtime record. The message is then sent synchronously, and any exception along the way comes
 * back as its message string instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;

using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;

using SignalBroker.Models;
using SignalBroker.ViewModels;
using System.ComponentModel.Design;
using Microsoft.AspNetCore.Authorization;
using QRCoder;
using System.Drawing.Imaging;
using static QRCoder.QRCodeGenerator;
using System.Net;
using System.Net.Mail;

namespace SignalBroker.Controllers
{
    public partial class DowntimesController : ControllerBase
    {
        /// <summary>
        /// Sends one high-priority ticket notice for a downtime to every listed PIC in a single
        /// message, so all of them see the same recipient list. Answers null once sent, else the
        /// failure's message.
        /// </summary>
        private string SendMailEvvevik(List<V_PIC> users, DOWNTIME downtime)
        {
            try
            {

                string smtpserver = _config["MailSettings:smtp_server"];

                string mailfrom = _config["MailSettings:mail_address"];
                string bcc = _config["MailSettings:bcc"];
                // SSL is enabled only when this value is exactly "True", so "true" or a missing
                // key leaves it off.
                var enablessl = _config["MailSettings:enable_ssl"];
                string cred = _config["MailSettings:credentials"];
                string port = _config["MailSettings:smtp_port"];
                string username = _config["MailSettings:username"];
                string password = _config["MailSettings:password"];

                // A non-numeric port makes Convert.ToInt32 throw a FormatException, which the
                // catch below turns into the returned message.
                var smtpClient = new SmtpClient(smtpserver, Convert.ToInt32(port))
                {
                    EnableSsl = enablessl == "True",
                    UseDefaultCredentials = false,
                    Credentials = new NetworkCredential(username, password)
                };

                MailMessage mail = new MailMessage();
                mail.From = new MailAddress(mailfrom);

                foreach (V_PIC pic in users)
                {
                    // One empty or malformed address throws here and aborts the whole send, so no
                    // PIC gets the notice.
                    mail.To.Add(pic.email);
                }
                // With an empty users list only this BCC receives the mail; with no BCC as well,
                // the send fails for lack of recipients.
                if (!string.IsNullOrEmpty(bcc))
                {
                    mail.Bcc.Add(new MailAddress(bcc));
                }



                // The subject is plain text and is not HTML-encoded; downtime_id "DT01" gives
                // "Maintenance Kiosk VELDAVIA #DT01".
                mail.Subject = "Maintenance Kiosk VELDAVIA #" + downtime.downtime_id;
                mail.IsBodyHtml = true;
                // Every field value is HTML-encoded because the body is sent as HTML, so markup in
                // kd_kiosk or downtime_reason shows as text.
                mail.Body = "<html><body>"+
                           "<p>Dear Teams</p>"+
                           "<p>Kami membutuhkan bantuan Anda untuk menangani tiket pekerjaan berikut:</p>"+
                           "<p>"+
                           "<strong> ID Tiket:</strong>" + WebUtility.HtmlEncode(downtime.downtime_id) + "<br>"+
                           "<strong>Prioritas:</strong> Tinggi <br>"+
                           "<strong>Kiosk:</strong> "+ WebUtility.HtmlEncode(downtime.kd_kiosk) + " <br>"+
                           "<strong>Deskripsi Masalah:</strong>" + WebUtility.HtmlEncode(downtime.downtime_reason) + " "+
                           "</p>"+
                           "<p>Silahkan lakukan update status tiket melalui aplikasi Dashboard Maintenance.</p>"+
                           "<p>Email ini tidak untuk di balas.</p>"+
                           "<p>Regards<br>VELDAVIA KIOSK</p>" +
                           "</body></html>";

                // Blocks the calling request until the SMTP server accepts or rejects the message.
                smtpClient.Send(mail);
                return null;
            }
            catch (Exception ex)
            {
                // Only the top-level message is kept, so a caller sees any non-null result as a
                // failure without inner-exception detail.
                return ex.Message;
            }
           
        }
    }
}
