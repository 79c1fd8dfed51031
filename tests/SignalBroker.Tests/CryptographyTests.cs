/*
 * Checks the Cryptography endpoints over HTTP: a string round trip under a caller-supplied key and
 * its refusal for the engineer role, a kiosk payload encrypted for one client and read back
 * together with the verification row it stored, and the not-found answer shared by unknown and
 * inactive clients. The kiosk tests create their own client rows through Hub.AddClient, so each
 * works against a fresh client id.
 */
using System.Net;
using Microsoft.EntityFrameworkCore;
using Xunit;
using static SignalBroker.Tests.AppFixture;

namespace SignalBroker.Tests;

[Collection("app")]
public class CryptographyTests(AppFixture app)
{
    [Fact]
    public async Task EncryptString_and_DecryptString_round_trip_with_the_callers_key()
    {
        var user = await app.ClientAs("user");
        // The cipher is taken as the raw response text and only checked to differ from the plain
        // text before being posted back unchanged.
        var cipher = await (await user.PostAsync("svc/Cryptography/EncryptString", Json(new { key = "0123456789abcdef", plain_text = "rahasia kiosk" }))).Content.ReadAsStringAsync();
        Assert.NotEqual("rahasia kiosk", cipher);

        var plain = await (await user.PostAsync("svc/Cryptography/DecryptString", Json(new { key = "0123456789abcdef", cipher_text = cipher }))).Content.ReadAsStringAsync();
        Assert.Equal("rahasia kiosk", plain);
        // The engineer role is refused with Forbidden, while the user role above may encrypt.
        Assert.Equal(HttpStatusCode.Forbidden, (await (await app.ClientAs("engineer")).PostAsync("svc/Cryptography/EncryptString", Json(new { key = "0123456789abcdef", plain_text = "x" }))).StatusCode);
    }

    [Fact]
    public async Task EncryptKiosk_stores_a_verification_whose_transaction_DecryptKiosk_reads_back()
    {
        var clientId = await Hub.AddClient(app, "BR-CRYPTO", "G1");
        var user = await app.ClientAs("admin");

        // The name is sent padded with spaces; both the decrypted data and the stored pic are
        // expected trimmed.
        var encrypted = await Read(await user.PostAsync("svc/Cryptography/EncryptKiosk", Json(new { client_id = clientId, plain_text = new { nik = "3201", nama = " BUDI ", jenis_kelamin = "L", tempat_lahir = "BANDUNG", tanggal_lahir = "02-02-1980" } })));
        Assert.Equal((200, "Success"), ((int)encrypted["code"], (string)encrypted["message"]));

        var decrypted = await Read(await user.PostAsync("svc/Cryptography/DecryptKiosk", Json(new { client_id = clientId, cipher_text = (string)encrypted["text"] })));
        var data = decrypted["data"];
        Assert.Equal(("3201", "BUDI", "BANDUNG"), ((string)data["nik"], (string)data["nama"], (string)data["tempat_lahir"]));

        // FirstAsync fails the test if no verification row was stored for this client.
        var stored = await app.Db(db => db.VERIFICATIONs.AsNoTracking().FirstAsync(v => v.client_id == clientId));
        // The row's transaction id is the one inside the decrypted data, its branch is the
        // client's and status is 1.
        Assert.Equal(((string)data["transaction_id"], "BR-CRYPTO", "BUDI", (string)encrypted["text"], 1), (stored.transaction_id, stored.branch_id, stored.pic, stored.cipher_text, stored.status));
    }

    [Fact]
    public async Task An_unknown_or_inactive_client_is_not_found()
    {
        var user = await app.ClientAs("sa");
        var inactive = await Hub.AddClient(app, "BR-CRYPTO", "G1");
        // Status 0 makes the freshly added client inactive, which must be answered like an unknown
        // one.
        await app.Db(db => db.CLIENTs.Where(c => c.client_id == inactive).ExecuteUpdateAsync(s => s.SetProperty(c => c.status, 0)));

        foreach (var (path, clientId) in new[] { ("DecryptKiosk", "no-such-client"), ("EncryptKiosk", inactive) })
        {
            // One body carries both cipher_text and plain_text, so the same payload serves either
            // endpoint.
            var response = await user.PostAsync("svc/Cryptography/" + path, Json(new { client_id = clientId, cipher_text = "", plain_text = new { nik = "1", nama = "A", jenis_kelamin = "L", tempat_lahir = "B", tanggal_lahir = "C" } }));
            Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
            Assert.Equal("Client Notfound", (string)(await Read(response))["message"]);
        }
    }
}
