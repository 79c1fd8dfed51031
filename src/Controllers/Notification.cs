/*
 * Turns plain HTTP calls into SignalR pushes on the Messaging hub. Two actions push to every
 * connected client: a text message and a QR code image built from the posted view model.
 * CloseVerif first marks a transaction closed in the database. It then sends a close notice only
 * to the stored connection ids of connected web clients that share the transaction client's branch
 * and group.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using SignalBroker.Hubs;
using SignalBroker.Models;
using SignalBroker.ViewModels;
using QRCoder;

namespace SignalBroker.Controllers
{
    [ApiController]
    [Route("[controller]")]
    public class Notification : ControllerBase
    {
        private readonly IHubContext<Messaging> _hubContext;
        private readonly SignalDataContext _db;
        private readonly AppSettings _options;

        public Notification(IHubContext<Messaging> hubContext, SignalDataContext context, IOptions<AppSettings> options)
        {
            _hubContext = hubContext;
            _db = context;
            // The AppSettings value is read once, when the controller is constructed.
            _options = options.Value;
        }

        [Route("Send")]
        [HttpGet]
        public IActionResult SendRequest(string msg)
        {
            // The event name is "ReceiveMessage", with "Notification" as the first argument and
            // the query-string text as the second.
            _hubContext.Clients.All.SendAsync("ReceiveMessage", "Notification", msg);

            return Ok();
        }

        [Route("generateqr")]
        [HttpPost]
        public IActionResult GenerateQR(QRViewModel content)
        {
            // The whole view model is serialized to JSON, and that JSON text becomes the QR
            // payload.
            var jsonData = JsonConvert.SerializeObject(content);

            var qrGenerator = new QRCodeGenerator();
            var qrCodeData = qrGenerator.CreateQrCode(jsonData, QRCodeGenerator.ECCLevel.Q);
            var qrCode = new QRCode(qrCodeData);

            // 60 is the pixel size of each QR module, so the image grows with the payload length.
            var qrCodeImage = qrCode.GetGraphic(60);
            var qrBytes = qrCodeImage.BitmapToByteArray();

            // Wrapping the bytes as a data URI lets clients set the value directly as an image
            // source.
            string imgBase64 = string.Format("data:image/png;base64,{0}", Convert.ToBase64String(qrBytes));

            _hubContext.Clients.All.SendAsync("GenerateQR", imgBase64);

            return Ok();
        }

        [Route("CloseVerif")]
        [HttpPost]
        public async Task<IActionResult> CloseVerif(CloseVerifViewModel content)
        {
            // When the id matches no transaction, nothing is changed or sent and the call still
            // returns 200.
            var transaction = await _db.TRANSACTIONs.Where(m => m.transaction_id == content.transaction_id).FirstOrDefaultAsync();
            if (transaction != null)
            {

                // The closed state (status 0 and a local-time closed_at) is saved before any
                // client is notified.
                transaction.status = 0;
                transaction.closed_at = DateTime.Now;
                await _db.SaveChangesAsync();

                var client = await _db.CLIENTs.Where(m => m.client_id == transaction.client_id).FirstOrDefaultAsync();

                var clientList = await _db.CLIENTs.Where(m => m.branch_id == client.branch_id &&
                                                    m.group_id == client.group_id &&
                                                    m.client_mode == "WEB" &&
                                                    m.connection_status == "Connected").ToListAsync();
                foreach (var c in clientList)
                {
                    // Each recipient is addressed by its stored connection id and receives
                    // "UpdateQR" with the text "Closed".
                    await _hubContext.Clients.Client(c.connection_id).SendAsync("UpdateQR", "Closed");
                }
            }

            return Ok();
        }
    }
}
