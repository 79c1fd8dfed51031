/*
 * Tests the svc/Verifications endpoints over HTTP. In one path, a kiosk posts a person's data,
 * which is stored encrypted against a known kiosk and listed to admins. In the other, plain
 * verification rows are created, read, replaced and deleted by id. Results are checked by reading
 * them back through the API, and the cipher text is checked by decrypting it through
 * svc/Cryptography with the key from AppSettings.
 */
using System.Net;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Newtonsoft.Json.Linq;
using SignalBroker.Models;
using Xunit;
using static SignalBroker.Tests.AppFixture;

namespace SignalBroker.Tests;

[Collection("app")]
public class VerificationsTests(AppFixture app)
{
    [Fact]
    public async Task A_kiosk_verification_is_stored_with_the_encrypted_person_and_listed()
    {
        // A fresh kiosk code per run keeps this kiosk and its verification unique in the shared
        // database.
        var kd = "VK" + Guid.NewGuid().ToString("N")[..8];
        // The kiosk is inserted directly, because the verification post is rejected for an unknown
        // kiosk code.
        await app.Db(db => { db.KIOSKs.Add(new KIOSK { kd_kiosk = kd, client_id = "C-" + kd, status = 1 }); return db.SaveChangesAsync(); });
        var admin = await app.ClientAs("admin");
        var person = new { kd_kiosk = kd, client_id = "C-" + kd, nik = "3201", nama = "Dewi", jenis_kelamin = "p", tempat_lahir = "Depok", tanggal_lahir = "03-03-1993" };

        // Numbered by the database, so the next ordinary insert does not clash.
        var before = (int)(await Read(await admin.PostAsync("svc/Verifications/PostDataVerification", Json(new { transaction_id = "T" + kd, client_id = "P" + kd }))))["id"];
        var body = await Read(await admin.PostAsync("svc/Verifications", Json(person)));
        Assert.Equal((200, true, "Verification Sentuh success"), ((int)body["code"], (bool)body["status"], (string)body["message"]));

        // The list can hold rows from other tests, so the row is picked by this test's kiosk code.
        var row = ((JArray)await Read(await admin.GetAsync("svc/Verifications"))).Single(v => (string)v["kd_kiosk"] == kd);
        Assert.Equal(("C-" + kd, "KIOSK", "Dewi", 1, before + 1), ((string)row["client_id"], (string)row["source"], (string)row["pic"], (int)row["status"], (int)row["id"]));
        // The same trimmed HasKey setting is sent to the decrypt endpoint, so a cipher made with
        // another key would not read back.
        var key = app.Services.GetRequiredService<IOptions<AppSettings>>().Value.HasKey.Trim();
        var plain = JObject.Parse(await (await admin.PostAsync("svc/Cryptography/DecryptString", Json(new { key, cipher_text = (string)row["cipher_text"] }))).Content.ReadAsStringAsync());
        // The stored fields come back upper-cased: "Dewi" as "DEWI", "p" as "P", "Depok" as
        // "DEPOK"; the digits of nik stay as sent.
        Assert.Equal(("3201", "DEWI", "P", "DEPOK"), ((string)plain["nik"], (string)plain["nama"], (string)plain["jenis_kelamin"], (string)plain["tempat_lahir"]));

        // An unknown kiosk is reported in the body as code 404 with status false.
        var missing = await Read(await admin.PostAsync("svc/Verifications", Json(person with { kd_kiosk = "NOKIOSK" })));
        Assert.Equal((404, false, "Kiosk not found"), ((int)missing["code"], (bool)missing["status"], (string)missing["message"]));
        // A client logged in with the "user" role is refused the list.
        Assert.Equal(HttpStatusCode.Forbidden, (await (await app.ClientAs("user")).GetAsync("svc/Verifications")).StatusCode);
    }

    [Fact]
    public async Task Verification_rows_are_created_read_updated_and_deleted_by_id()
    {
        var admin = await app.ClientAs("sa");
        // Creating returns 201 with the new id in the body and a Location header pointing at the
        // read-by-id route.
        var created = await admin.PostAsync("svc/Verifications/PostDataVerification", Json(new { transaction_id = "TRX-CRUD", kd_kiosk = "K1", source = "WEB", status = 1 }));
        Assert.Equal(HttpStatusCode.Created, created.StatusCode);
        var id = (int)(await Read(created))["id"];
        Assert.EndsWith("/GetDataVerificationById/" + id, created.Headers.Location.ToString());
        Assert.Equal("TRX-CRUD", (string)(await Read(await admin.GetAsync(created.Headers.Location)))["transaction_id"]);

        // The PUT replaces the whole row, so source, left out of this body, comes back null.
        var updated = await Read(await admin.PutAsync("svc/Verifications/PutDataVerification", Json(new { id, transaction_id = "TRX-CRUD", kd_kiosk = "K2", status = 0 })));
        Assert.Equal(("K2", 0, (string)null), ((string)updated["kd_kiosk"], (int)updated["status"], (string)updated["source"]));

        // After deletion, reading, updating and deleting the same id all answer 404.
        Assert.Equal(HttpStatusCode.NoContent, (await admin.DeleteAsync("svc/Verifications/DeleteDataVerification/" + id)).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await admin.GetAsync("svc/Verifications/GetDataVerificationById/" + id)).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await admin.PutAsync("svc/Verifications/PutDataVerification", Json(new { id, kd_kiosk = "K3" }))).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await admin.DeleteAsync("svc/Verifications/DeleteDataVerification/" + id)).StatusCode);
    }
}
