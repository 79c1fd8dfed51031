/*
 * Exercises the notification endpoints over live hub connections. Plain messages and QR payloads
 * are broadcast to every connected client. Closing a transaction must reach a web client in the
 * owning client's group and mark the stored row closed. Each hub wait is registered before the
 * HTTP call that triggers it, so an early event cannot be missed.
 */
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json.Linq;
using SignalBroker.Models;
using Xunit;
using static SignalBroker.Tests.AppFixture;

namespace SignalBroker.Tests;

[Collection("app")]
public class NotificationTests(AppFixture app)
{
    [Fact]
    public async Task Send_and_generateqr_broadcast_to_every_hub_client()
    {
        var (listener, _) = await Hub.Connect(app);
        // The broadcast text is read from index 1 of the received arguments, and the QR payload
        // from index 0.
        var message = Hub.Next(listener, "ReceiveMessage", 2);
        var qr = Hub.Next(listener, "GenerateQR");
        var http = app.CreateClient();

        Assert.True((await http.GetAsync("Notification/Send?msg=printer%20ready")).IsSuccessStatusCode);
        Assert.Equal("printer ready", (await message)[1]);

        Assert.True((await http.PostAsync("Notification/generateqr", Json(new { transaction_id = "TRX-GEN", nik = "3201", nama = "ANI" }))).IsSuccessStatusCode);
        // The QR argument has to go through Hub.DecodeQr before it parses as the JSON object that
        // was posted.
        var data = JObject.Parse(Hub.DecodeQr((string)(await qr)[0]));
        Assert.Equal(("TRX-GEN", "ANI"), ((string)data["transaction_id"], (string)data["nama"]));
        await listener.DisposeAsync();
    }

    [Fact]
    public async Task CloseVerif_closes_the_transaction_and_tells_the_groups_web_clients()
    {
        var owner = await Hub.AddClient(app, "BR-CLOSE", "G1", "EKTP-READER");
        var (web, _) = await Hub.Connect(app, await Hub.AddClient(app, "BR-CLOSE", "G1", "BROWSER", "WEB"));
        var id = "TRX" + Guid.NewGuid().ToString("N")[..10];
        // The transaction starts open (status 1) and is owned by the reader client in group G1, so
        // closing it has a group with a web client to notify.
        await app.Db(db => { db.TRANSACTIONs.Add(new TRANSACTION { transaction_id = id, branch_id = "BR-CLOSE", client_id = owner, status = 1, created_at = DateTime.Now }); return db.SaveChangesAsync(); });
        var update = Hub.Next(web, "UpdateQR");

        Assert.True((await app.CreateClient().PostAsync("Notification/CloseVerif", Json(new { transaction_id = id }))).IsSuccessStatusCode);

        Assert.Equal("Closed", (await update)[0]);
        // AsNoTracking reads the row as the endpoint stored it: status must drop from 1 to 0 and
        // closed_at must be set.
        var row = await app.Db(db => db.TRANSACTIONs.AsNoTracking().FirstAsync(t => t.transaction_id == id));
        Assert.Equal(0, row.status);
        Assert.NotNull(row.closed_at);
        await web.DisposeAsync();
    }
}
