/*
 * Hub gathers helpers for SignalR clients of the broker: connecting and registering under a client
 * key, awaiting the next event of a name, adding client rows, and reading the QR image sent as a
 * data URI. HubTests uses them to check registration and disconnection bookkeeping, ping and pong
 * between a kiosk and its group's web clients, message relays, the KTP reader's scan mode and the
 * encrypted QR that follows DataKtp. Each listener from Next is set up before the call that
 * triggers its event, since a handler added later would miss it.
 */
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json.Linq;
using SignalBroker.Models;
using Xunit;
using static SignalBroker.Tests.AppFixture;

namespace SignalBroker.Tests;

/// <summary>SignalR clients of the hub at /messaging, and the clients rows they register as.</summary>
public static class Hub
{
    /// <summary>
    /// The MyConnectionId listener goes on before StartAsync, because the id is sent once the
    /// connection opens; with a key, Registration is then called with the connection's own id and
    /// must answer Success.
    /// </summary>
    public static async Task<(HubConnection hub, string id)> Connect(AppFixture app, string clientKey = null)
    {
        var hub = app.HubClient();
        var myId = Next(hub, "MyConnectionId");
        await hub.StartAsync();
        var id = (string)(await myId)[0];
        if (clientKey != null)
        {
            var status = Next(hub, "RegistrationStatus");
            await hub.InvokeAsync("Registration", clientKey, id);
            Assert.Equal("Success", (await status)[0]);
        }
        return (hub, id);
    }

    /// <summary>The arguments of the next event of that name (all strings).</summary>
    public static Task<object[]> Next(HubConnection hub, string name, int arity = 1)
    {
        // RunContinuationsAsynchronously keeps the awaiting test code from running inline inside
        // the SignalR receive callback.
        var received = new TaskCompletionSource<object[]>(TaskCreationOptions.RunContinuationsAsynchronously);
        // Declared before assignment so the callback can dispose its own subscription after the
        // first event; later events of that name are then ignored.
        IDisposable handler = null;
        // Every argument is typed as string, so arity must match the number of arguments the event
        // sends.
        handler = hub.On(name, Enumerable.Repeat(typeof(string), arity).ToArray(), (args, _) =>
        {
            if (received.TrySetResult(args)) handler?.Dispose();
            return Task.CompletedTask;
        }, null);
        // After 15 seconds the task faults with a TimeoutException, so a missing event fails the
        // test instead of hanging it.
        return received.Task.WaitAsync(TimeSpan.FromSeconds(15));
    }

    public static Task<string> AddClient(AppFixture app, string branch, string group, string type = "KIOSK", string mode = "KIOSK") => app.Db(async db =>
    {
        // "C" plus ten random hex characters keeps each client id unique; status 1 marks the
        // client active.
        var client = new CLIENT { branch_id = branch, group_id = group, client_id = "C" + Guid.NewGuid().ToString("N")[..10], client_name = type, client_type = type, client_mode = mode, status = 1, created_at = DateTime.Now };
        db.CLIENTs.Add(client);
        await db.SaveChangesAsync();
        return client.client_id;
    });

    /// <summary>
    /// Reads the row without tracking, as the hub last wrote it.
    /// </summary>
    public static Task<CLIENT> Client(AppFixture app, string clientId) =>
        app.Db(db => db.CLIENTs.AsNoTracking().FirstAsync(c => c.client_id == clientId));

    /// <summary>The text of the QR code in a data:image/png;base64 URI.</summary>
    public static string DecodeQr(string dataUri)
    {
        Assert.StartsWith("data:image/png;base64,", dataUri);
        // The range from 22 skips the 22-character "data:image/png;base64," prefix.
        using var png = new System.Drawing.Bitmap(new MemoryStream(Convert.FromBase64String(dataUri[22..])));
        // 60 px a module: every tenth pixel keeps each module 6 px wide and sharp.
        using var small = new System.Drawing.Bitmap(png.Width / 10, png.Height / 10);
        using (var g = System.Drawing.Graphics.FromImage(small))
        {
            // Nearest neighbour copies whole pixels instead of blending module edges into grey.
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
            g.DrawImage(png, 0, 0, small.Width, small.Height);
        }
        var rect = new System.Drawing.Rectangle(0, 0, small.Width, small.Height);
        // Format32bppArgb stores each pixel as bytes in blue, green, red, alpha order, the BGRA32
        // layout given to the luminance source below.
        var bits = small.LockBits(rect, System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
        // At four bytes a pixel the stride equals the width times four, so the rows lie back to
        // back as the luminance source reads them.
        var pixels = new byte[bits.Stride * bits.Height];
        System.Runtime.InteropServices.Marshal.Copy(bits.Scan0, pixels, 0, pixels.Length);
        small.UnlockBits(bits);
        var source = new ZXing.RGBLuminanceSource(pixels, small.Width, small.Height, ZXing.RGBLuminanceSource.BitmapFormat.BGRA32);
        // PURE_BARCODE tells the reader the image holds only the unrotated code, so it needs no
        // search for the code's position.
        var pure = new Dictionary<ZXing.DecodeHintType, object> { [ZXing.DecodeHintType.PURE_BARCODE] = true };
        return new ZXing.QrCode.QRCodeReader().decode(new ZXing.BinaryBitmap(new ZXing.Common.HybridBinarizer(source)), pure).Text;
    }
}

[Collection("app")]
public class HubTests(AppFixture app)
{
    [Fact]
    public async Task Registration_connects_a_known_client_and_disconnecting_releases_it()
    {
        // A client kept with its full IPv6 address, through the clients screen.
        var created = await (await app.ClientAs("admin")).PostAsync("svc/Clients", Json(new { branch_id = "BR-REG", group_id = "G1", client_name = "KIOSK", client_type = "KIOSK", client_mode = "KIOSK", status = 1, ip_address = "2001:0db8:85a3:0000:0000:8a2e:0370:7334" }));
        Assert.Equal(System.Net.HttpStatusCode.Created, created.StatusCode);
        var key = (string)(await Read(created))["client_id"];
        // The watcher connects without registering, only to observe broadcasts.
        var (watcher, watcherId) = await Hub.Connect(app);
        // Armed before the kiosk connects, so the announcement can't be missed.
        var connected = Hub.Next(watcher, "ClientConnected");

        var (kiosk, kioskId) = await Hub.Connect(app, key);

        // The announcement is a JSON string carrying the client key and the new connection id.
        var announced = JObject.Parse((string)(await connected)[0]);
        Assert.Equal(key, (string)announced["client_id"]);
        Assert.Equal(kioskId, (string)announced["connection_id"]);
        var row = await Hub.Client(app, key);
        Assert.Equal(("Connected", kioskId), (row.connection_status, row.connection_id));
        // A CONNECTIONs row links the key to the kiosk's connection id.
        Assert.True(await app.Db(db => db.CONNECTIONs.AnyAsync(c => c.client_key == key && c.connection_id == kioskId)));

        // A connection id that is not the caller's own is refused; "Failed" goes to that id.
        var failed = Hub.Next(watcher, "RegistrationStatus");
        // The kiosk names the watcher's id: "Failed" reaches the watcher, and the stored
        // connection_id stays the kiosk's.
        await kiosk.InvokeAsync("Registration", key, watcherId);
        Assert.Equal("Failed", (await failed)[0]);
        Assert.Equal(kioskId, (await Hub.Client(app, key)).connection_id);

        var disconnected = Hub.Next(watcher, "ClientDisconnected");
        // Disposing the kiosk closes its connection; the broadcast carries the old id and the row
        // is reset to Disconnected with an empty id.
        await kiosk.DisposeAsync();
        Assert.Equal(kioskId, (await disconnected)[0]);
        row = await Hub.Client(app, key);
        Assert.Equal(("Disconnected", ""), (row.connection_status, row.connection_id));
        await watcher.DisposeAsync();
    }

    [Fact]
    public async Task Ping_reaches_a_connected_client_and_Pong_the_web_clients_of_its_group()
    {
        // The kiosk and the first web client share group G1 of one branch; the other web client is
        // in G2.
        var kioskKey = await Hub.AddClient(app, "BR-PING", "G1");
        var (kiosk, _) = await Hub.Connect(app, kioskKey);
        var (web, webId) = await Hub.Connect(app, await Hub.AddClient(app, "BR-PING", "G1", "BROWSER", "WEB"));
        var (otherWeb, _) = await Hub.Connect(app, await Hub.AddClient(app, "BR-PING", "G2", "BROWSER", "WEB"));

        // The event name is spelled as the hub sends it; the kiosk receives the connection id of
        // the pinging web client.
        var ping = Hub.Next(kiosk, "RecievePing");
        await web.InvokeAsync("Ping", kioskKey);
        Assert.Equal(webId, (await ping)[0]);

        var pong = Hub.Next(web, "RecievePong");
        // Armed on the G2 client and checked at the end: the pong must not reach a web client of
        // another group.
        var strayPong = Hub.Next(otherWeb, "RecievePong");
        await kiosk.InvokeAsync("Pong", kioskKey);
        Assert.Equal("Connected", (await pong)[0]);

        var unknown = Hub.Next(web, "RecievePong");
        // Pinging a key with no row answers the pinger itself with "Disconnected".
        await web.InvokeAsync("Ping", "no-such-client");
        Assert.Equal("Disconnected", (await unknown)[0]);
        // The G2 wait is still pending, so no pong reached that client.
        Assert.False(strayPong.IsCompleted);
        foreach (var c in new[] { kiosk, web, otherWeb }) await c.DisposeAsync();
    }

    [Fact]
    public async Task Relays_reach_everyone_and_KTPReader_puts_the_groups_readers_in_scan_mode()
    {
        var (reader, _) = await Hub.Connect(app, await Hub.AddClient(app, "BR-KTP", "G1", "EKTP-READER"));
        var (web, webId) = await Hub.Connect(app, await Hub.AddClient(app, "BR-KTP", "G1", "BROWSER", "WEB"));

        // All three listeners are armed before the web client sends; the relays carry two
        // arguments, the Client notice one.
        var message = Hub.Next(reader, "ReceiveMessage", 2);
        var webMessage = Hub.Next(reader, "ReceiveWeb", 2);
        var notice = Hub.Next(reader, "Client");
        await web.InvokeAsync("SendMessage", "operator", "hello");
        await web.InvokeAsync("WebClient", "operator", "to the screens");
        // The reader's notice is the sender's connection id plus a fixed suffix, not the arguments
        // passed here.
        await web.InvokeAsync("NotificationMessage", "hi", "U1");
        Assert.Equal(new object[] { "operator", "hello" }, await message);
        Assert.Equal(new object[] { "operator", "to the screens" }, await webMessage);
        Assert.Equal(webId + " Connected Successfully", (await notice)[0]);

        var scan = Hub.Next(reader, "ScanMode");
        var echoed = Hub.Next(web, "ReceiveKTPReader");
        // The reader gets ScanMode, and the sender gets the same argument back as
        // ReceiveKTPReader.
        await web.InvokeAsync("KTPReader", "scan");
        Assert.Equal("scan", (await scan)[0]);
        Assert.Equal("scan", (await echoed)[0]);
        // Invoking EncryptString over the hub fails with a HubException.
        await Assert.ThrowsAsync<Microsoft.AspNetCore.SignalR.HubException>(() => web.InvokeAsync<string>("EncryptString", "0123456789abcdef", "x"));
        await reader.DisposeAsync();
        await web.DisposeAsync();
    }

    [Fact]
    public async Task DataKtp_sends_the_group_a_QR_of_the_encrypted_ektp_and_opens_a_transaction()
    {
        var readerKey = await Hub.AddClient(app, "BR-QR", "G1", "EKTP-READER");
        var (reader, _) = await Hub.Connect(app, readerKey);
        var (web, _) = await Hub.Connect(app, await Hub.AddClient(app, "BR-QR", "G1", "BROWSER", "WEB"));
        var qr = Hub.Next(web, "GenerateQR");

        // The NIK is sent padded with spaces; the decrypted data holds it trimmed.
        await reader.InvokeAsync("DataKtp", Newtonsoft.Json.JsonConvert.SerializeObject(new { nik = " 3201010101010001 ", nama = "SITI", jenis_kelamin = "P", tempat_lahir = "BOGOR", tanggal_lahir = "01-01-1990" }));

        // The QR text is the cipher itself; the reader's transaction row stores that cipher with
        // status 1 and the reader's branch.
        var cipher = Hub.DecodeQr((string)(await qr)[0]);
        var transaction = await app.Db(db => db.TRANSACTIONs.FirstAsync(t => t.client_id == readerKey));
        Assert.Equal((cipher, 1, "BR-QR"), (transaction.cipher_text, transaction.status, transaction.branch_id));

        // The payload is the QR data, encrypted with AppSettings.HasKey: the kiosk endpoint reads it back.
        var user = await app.ClientAs("user");
        var data = (await Read(await user.PostAsync("svc/Cryptography/DecryptKiosk", Json(new { client_id = readerKey, cipher_text = cipher }))))["data"];
        Assert.Equal((transaction.transaction_id, "3201010101010001", "SITI"), ((string)data["transaction_id"], (string)data["nik"], (string)data["nama"]));
        // The data expires about 120 seconds after it is created; the one-second margin on each
        // side allows for rounding of the serialized times.
        Assert.InRange(((DateTime)data["expired"] - (DateTime)data["created_at"]).TotalSeconds, 119, 121);
        await reader.DisposeAsync();
        await web.DisposeAsync();
    }
}
