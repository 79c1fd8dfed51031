/*
 * Tests the svc/UploadData/UploadJson endpoints, which take a multipart form whose "file" part
 * holds a JSON array and store each element as a row of the matching table. Seed builds that form,
 * either from objects serialized with Newtonsoft or from raw text, and also queues blank forms for
 * a kiosk. The tests check that uploaded rows keep the ids they carry, that a later ordinary
 * insert continues after the highest uploaded id, and which 400 replies come from a missing,
 * unparseable or empty file.
 */
using System.Net;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Xunit;
using static SignalBroker.Tests.AppFixture;

namespace SignalBroker.Tests;

/// <summary>Rows and blank forms uploaded through the program's endpoints for the tests.</summary>
public static class Seed
{
    /// <summary>Posts rows (or raw text) as the JSON file of svc/UploadData/UploadJson{what}.</summary>
    public static Task<HttpResponseMessage> Upload(HttpClient client, string what, object rows)
    {
        // Raw text goes into the part unchanged, so callers can send broken or empty JSON;
        // anything else is serialized first, and the part is always named "file" with the file
        // name data.json.
        var form = new MultipartFormDataContent();
        form.Add(new StringContent(rows as string ?? JsonConvert.SerializeObject(rows)), "file", "data.json");
        return client.PostAsync("svc/UploadData/UploadJson" + what, form);
    }

    /// <summary>Blank forms (code, status) of a kiosk, queued (seq 1, 2, ...) in the given order.</summary>
    public static async Task Forms(HttpClient client, string kd, params (string code, int status)[] forms) =>
        (await Upload(client, "Blangko", forms.Select((f, i) => new { kd_kiosk = kd, kd_blangko = f.code, f.status, seq = i + 1 }))).EnsureSuccessStatusCode();
}

/// <summary>
/// Tests in the "app" collection share one AppFixture and its database, and xUnit does not run them
/// in parallel with each other.
/// </summary>
[Collection("app")]
public class UploadDataTests(AppFixture app)
{
    [Fact]
    public async Task Each_upload_stores_the_rows_of_its_file_with_their_ids()
    {
        var client = app.CreateClient();
        // A random id and tag keep these rows apart from rows written by other tests in the same
        // shared database.
        var id = Random.Shared.Next(1_000_000, 999_999_999);
        var tag = "U" + id;
        var at = new DateTime(2026, 3, 1, 8, 30, 0);
        var files = new (string what, object row, string reply)[]
        {
            ("Blangko", new { id, kd_kiosk = tag, kd_blangko = tag, status = 2, seq = 1, created_at = at }, "1 berhasil dimasukkan."),
            ("Print", new { id, kd_kiosk = tag, no_blangko = tag, no_certificate = tag, created_at = at, is_deleted = true }, "1 user berhasil dimasukkan ke print."),
            ("Kiosk", new { id, kd_kiosk = tag, province = "Bali" }, "1 berhasil dimasukkan."),
            ("Branches", new { id, branch_id = tag, branch_name = "Cabang", branch_type = 2 }, "1 berhasil dimasukkan."),
            ("Downtime", new { id, downtime_id = tag, kd_kiosk = tag, status = "Closed", created_date = "2026-03-01", start_time = at }, "1 user berhasil dimasukkan ke print."),
            ("Verification", new { id, transaction_id = tag, kd_kiosk = tag, client_id = tag, status = 1, created_at = at }, "1 verification berhasil dimasukkan."),
            ("Users", new { id, user_id = tag, username = tag, email = tag + "@kiosk.example", role = "admin", status = 1, cxtid = "CX" + tag, password = BCrypt.Net.BCrypt.HashPassword("rahasia") }, "1 user berhasil dimasukkan."),
        };
        // Each endpoint gets a one-element array, and its reply text must match exactly.
        foreach (var (what, row, reply) in files)
            Assert.Equal(reply, await (await Seed.Upload(client, what, new[] { row })).Content.ReadAsStringAsync());

        // Reads every row back by the id it was uploaded with, which proves the given id was kept
        // rather than replaced by a generated one.
        var stored = await app.Db(async db => new[]
        {
            (await db.BLANGKOs.FindAsync(id)).kd_blangko, (await db.PRINTs.FindAsync(id)).no_certificate,
            (await db.KIOSKs.FindAsync(id)).kd_kiosk, (await db.BRANCHes.FindAsync(id)).branch_id,
            (await db.DOWNTIMEs.FindAsync(id)).downtime_id, (await db.VERIFICATIONs.FindAsync(id)).transaction_id,
            (await db.USERs.FindAsync(id)).user_id, (await db.DOWNTIMEs.FindAsync(id)).created_date.ToString("yyyy-MM-dd"),
            (await db.PRINTs.FindAsync(id)).is_deleted.ToString(), (await db.USERs.FindAsync(id)).CXTID,
        });
        // The date string, the is_deleted flag and the CXTID column show that those fields were
        // mapped as well as the keys.
        Assert.Equal(new[] { tag, tag, tag, tag, tag, tag, tag, "2026-03-01", "True", "CX" + tag }, stored);

        // The password was stored as a BCrypt hash, so logging in with the plain text proves the
        // uploaded user can authenticate and keeps its role.
        var login = await Read(await client.PostAsync("api/Auth/login", Json(new { email = tag + "@kiosk.example", password = "rahasia" })));
        Assert.Equal("admin", (string)login["role"]);
    }

    [Fact]
    public async Task After_a_dump_with_ids_the_next_ordinary_insert_gets_the_id_after_its_highest()
    {
        var client = await app.ClientAs("admin");
        // Starting 10 above the current maximum (or 0 on an empty table) makes both uploaded ids
        // the new highest; with a maximum of 40, the upload stores ids 49 and 50 and the next
        // kiosk must get 51.
        var id = (await app.Db(db => db.KIOSKs.MaxAsync(k => (int?)k.id)) ?? 0) + 10;
        (await Seed.Upload(client, "Kiosk", new[] { new { id = id - 1, kd_kiosk = Code("K") }, new { id, kd_kiosk = Code("K") } })).EnsureSuccessStatusCode();
        var kd = await Kiosk(client);
        Assert.Equal(id + 1, await app.Db(db => db.KIOSKs.Where(k => k.kd_kiosk == kd).Select(k => k.id).SingleAsync()));
    }

    [Fact]
    public async Task An_upload_without_a_file_or_with_broken_or_empty_json_gets_400()
    {
        var client = app.CreateClient();
        // The form has a part, but none named "file".
        var none = await client.PostAsync("svc/UploadData/UploadJsonKiosk", new MultipartFormDataContent { { new StringContent("x"), "other" } });
        Assert.Equal(HttpStatusCode.BadRequest, none.StatusCode);
        Assert.Equal("File JSON tidak ditemukan atau kosong.", await none.Content.ReadAsStringAsync());

        // Truncated JSON makes parsing fail, and the reply starts with the parse prefix followed
        // by the error text.
        var broken = await Seed.Upload(client, "Kiosk", "[{\"kd_kiosk\":");
        Assert.Equal(HttpStatusCode.BadRequest, broken.StatusCode);
        Assert.StartsWith("Gagal parse JSON: ", await broken.Content.ReadAsStringAsync());

        // An array that parses but holds no rows gets its own message.
        var empty = await Seed.Upload(client, "Kiosk", "[]");
        Assert.Equal(HttpStatusCode.BadRequest, empty.StatusCode);
        Assert.Equal("Data user kosong.", await empty.Content.ReadAsStringAsync());
    }
}
