/*
 * Drives the svc/Prints endpoints end to end. It covers recording a print against a kiosk, its
 * printer and a form, and the limits on that. It also covers the raw CRUD and soft or hard
 * deletion routes, and the paged report. The report keeps only the latest print per kiosk and
 * form, and can be filtered, searched, sorted, paged and limited to an engineer's kiosks. Each
 * test makes its own kiosks, so rows from other tests in the shared database are filtered out by
 * kiosk code.
 */
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Newtonsoft.Json.Linq;
using SignalBroker.Models;
using Xunit;
using static SignalBroker.Tests.AppFixture;

namespace SignalBroker.Tests;

[Collection("app")]
public class PrintsTests(AppFixture app)
{
    /// <summary>
    /// Builds the body for recording a print on kiosk kd with form number form. The certificate
    /// becomes "C" plus the form number, and the client id "CL" plus the kiosk code, so the
    /// assertions can predict both.
    /// </summary>
    static object Print(string kd, string form) => new
    {
        kd_kiosk = kd, no_blangko = form, no_certificate = "C" + form, nik = "3273010101900001", nama = "Budi Santoso",
        jenis_kelamin = "Laki-laki", tempat_lahir = "Bandung", tanggal_lahir = "1990-01-01", client_id = "CL" + kd,
        print_id = "P1", status_pencetak = "1", source_print = "kiosk", jenis_cetak = "Baru"
    };

    /// <summary>
    /// Collapses a JSON reply into "code message", so one string comparison checks both the status
    /// code the body carries and its text.
    /// </summary>
    static async Task<string> Message(HttpResponseMessage response)
    {
        var body = await Read(response);
        return $"{body["code"]} {body["message"]}";
    }

    [Fact]
    public async Task Recording_a_print_encrypts_the_person_takes_a_sheet_and_uses_the_form_once()
    {
        var admin = await app.ClientAs("admin");
        var kd = await Kiosk(admin, papers: 5);
        await Seed.Forms(admin, kd, ("F" + kd, 2));

        Assert.Equal("200 Creaate Cetak Sertifikat success", await Message(await admin.PostAsync("svc/Prints", Json(Print(kd, "F" + kd)))));

        var (print, printer, form) = await app.Db(async db => (await db.PRINTs.SingleAsync(p => p.kd_kiosk == kd),
            await db.PRINTERs.SingleAsync(p => p.kd_kiosk == kd), await db.BLANGKOs.SingleAsync(b => b.kd_kiosk == kd)));
        // Starting from a printer with 5 sheets, one print leaves 4 on the printer, and the print
        // row records that same 4. The row also takes the printer's name, the upper-cased printing
        // name and the certificate, and stays undeleted.
        Assert.Equal((4, 4, "EPSON L1800", "BUDI SANTOSO", "CF" + kd, false), (printer.papers_qty, print.papers_qty, print.printer_name, print.nama_pencetak, print.no_certificate, print.is_deleted));
        // The transaction id is generated by the server as 32 upper-case hex characters.
        Assert.Matches("^[0-9A-F]{32}$", print.transaction_id);
        // The form used is marked status 3 and tagged with the kiosk that used it.
        Assert.Equal((3, "Sudah di gunakan", kd), (form.status, form.description, form.used_by));

        using var aes = Aes.Create();
        // The key is the configured HasKey, trimmed, taken as UTF-8 bytes. The test decrypts
        // cipher_text with AES-CBC to prove the stored personal data can be read back.
        aes.Key = Encoding.UTF8.GetBytes(app.Services.GetRequiredService<IOptions<AppSettings>>().Value.HasKey.Trim());
        var person = Encoding.UTF8.GetString(aes.DecryptCbc(Convert.FromBase64String(print.cipher_text), new byte[16]));
        // The encrypted JSON holds only the five identity fields, with text values upper-cased and
        // the birth date left as sent.
        Assert.Equal("{\"nik\":\"3273010101900001\",\"nama\":\"BUDI SANTOSO\",\"jenis_kelamin\":\"LAKI-LAKI\",\"tempat_lahir\":\"BANDUNG\",\"tanggal_lahir\":\"1990-01-01\"}", person);

        // Recording again with the same form is refused, because that form is already status 3.
        Assert.Equal("500 Blangko sudah pernah di cetak.", await Message(await admin.PostAsync("svc/Prints", Json(Print(kd, "F" + kd)))));
    }

    [Fact]
    public async Task Recording_a_print_refuses_an_unknown_kiosk_printer_or_form_and_other_roles()
    {
        var admin = await app.ClientAs("sa");
        // papers: null yields a kiosk with no printer row, which drives the "Printer not found"
        // branch.
        var noPrinter = await Kiosk(admin, papers: null);
        var kd = await Kiosk(admin, papers: 5);
        await Seed.Forms(admin, kd, ("N" + kd, 1));

        Assert.Equal("404 Kiosk not found", await Message(await admin.PostAsync("svc/Prints", Json(Print("NOKIOSK", "X")))));
        Assert.Equal("404 Printer not found", await Message(await admin.PostAsync("svc/Prints", Json(Print(noPrinter, "X")))));
        // A form seeded with 1 instead of 2 is answered as not found, so only forms in the usable
        // state count.
        Assert.Equal("404 Blangko not found", await Message(await admin.PostAsync("svc/Prints", Json(Print(kd, "N" + kd)))));
        // None of the refused requests took a sheet: the printer still holds 5.
        Assert.Equal(5, await app.Db(db => db.PRINTERs.Where(p => p.kd_kiosk == kd).Select(p => p.papers_qty).SingleAsync()));

        var user = await app.ClientAs("user");
        // The plain user role is turned away with 403 before any lookup.
        Assert.Equal(HttpStatusCode.Forbidden, (await user.PostAsync("svc/Prints", Json(Print(kd, "N" + kd)))).StatusCode);
    }

    [Fact]
    public async Task Print_rows_are_read_inserted_updated_and_deleted_softly_or_for_good()
    {
        var admin = await app.ClientAs("admin");
        var kd = await Kiosk(admin, papers: 5);
        await Seed.Forms(admin, kd, ("F" + kd, 2));
        // Uploaded with this explicit id, the row sits far above anything else so it can be named
        // later without colliding.
        const int top = 2_100_000_000;
        (await Seed.Upload(admin, "Print", new[] { new { id = top, kd_kiosk = kd, no_blangko = "B1", no_certificate = "C1" + kd } })).EnsureSuccessStatusCode();

        // Numbered by the database, so the next ordinary insert does not clash.
        var id = (int)(await Read(await admin.PostAsync("svc/Prints/PostDataPrint", Json(new { kd_kiosk = kd, no_blangko = "B2", no_certificate = "C2" + kd }))))["id"];
        Assert.Equal("200 Creaate Cetak Sertifikat success", await Message(await admin.PostAsync("svc/Prints", Json(Print(kd, "F" + kd)))));
        // The next recorded print gets id + 1, which shows inserts keep following the database's
        // own numbering after the high explicit id.
        Assert.Equal(id + 1, await app.Db(db => db.PRINTs.Where(p => p.no_blangko == "F" + kd).Select(p => p.id).SingleAsync()));
        // The same row must come back by plain id, by the GetDataPrintById route and by its
        // certificate number.
        foreach (var path in new[] { $"svc/Prints/{id}", $"svc/Prints/GetDataPrintById/{id}", $"svc/Prints/Sertifikat/C2{kd}" })
            Assert.Equal(id, (int)(await Read(await admin.GetAsync(path)))["id"]);
        Assert.Contains(await Read(await admin.GetAsync("svc/Prints")), p => (string)p["kd_kiosk"] == kd);

        // The PUT returns the updated row, so the new certificate and printing name are checked
        // straight from the reply.
        var put = await Read(await admin.PutAsync("svc/Prints/PutDataPrint", Json(new { id, kd_kiosk = kd, no_blangko = "B2", no_certificate = "C3" + kd, nama_pencetak = "SITI" })));
        Assert.Equal(("C3" + kd, "SITI"), ((string)put["no_certificate"], (string)put["nama_pencetak"]));
        var missing = await admin.PutAsync("svc/Prints/PutDataPrint", Json(new { id = top + 7 }));
        // An unknown id gives 404 with the plain text "Data not found" rather than JSON.
        Assert.Equal((HttpStatusCode.NotFound, "Data not found"), (missing.StatusCode, await missing.Content.ReadAsStringAsync()));

        // Soft deletion by id and by kiosk plus form both answer true. An unknown form (B9) or id
        // answers 404.
        Assert.True((bool)await Read(await admin.PutAsync($"svc/Prints/UpdateDeleted/{id}", null)));
        Assert.True((bool)await Read(await admin.PutAsync($"svc/Prints/UpdateDeletedKdBlangko/{kd}/B1", null)));
        Assert.Equal(HttpStatusCode.NotFound, (await admin.PutAsync($"svc/Prints/UpdateDeletedKdBlangko/{kd}/B9", null)).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await admin.PutAsync($"svc/Prints/UpdateDeleted/{top + 7}", null)).StatusCode);
        // The certificate was changed to C3 above, and once soft-deleted it is no longer found by
        // certificate.
        Assert.Equal(HttpStatusCode.NotFound, (await admin.GetAsync($"svc/Prints/Sertifikat/C3{kd}")).StatusCode);
        // Both soft-deleted rows of this kiosk, the one by id and the B1 row, show in the deleted
        // list.
        Assert.Equal(2, (await Read(await admin.GetAsync("svc/Prints/GetDeletedPrints"))).Count(p => (string)p["kd_kiosk"] == kd));

        // Hard deletion answers true the first time and false once the row is gone. After that the
        // explicit-id row cannot be read at all.
        Assert.True((bool)await Read(await admin.DeleteAsync($"svc/Prints/DeletedById/{id}")));
        Assert.True((bool)await Read(await admin.DeleteAsync($"svc/Prints/DeletedByKdBlangko/{kd}/B1")));
        Assert.False((bool)await Read(await admin.DeleteAsync($"svc/Prints/DeletedById/{id}")));
        Assert.False((bool)await Read(await admin.DeleteAsync($"svc/Prints/DeletedByKdBlangko/{kd}/B1")));
        Assert.Equal(HttpStatusCode.NotFound, (await admin.GetAsync($"svc/Prints/{top}")).StatusCode);
    }

    /// <summary>
    /// Builds a report request. draw is fixed at 3 so the echo can be checked, and the default sort
    /// is by form number ascending with the first 10 rows.
    /// </summary>
    static object Report(string user_id = null, string kd_kiosk = null, string jenis_cetak = null, DateTime? start_date = null, DateTime? end_date = null,
        string searchValue = "", string sortColumn = "no_blangko", string sortDirection = "asc", int start = 0, int length = 10) =>
        new { user_id, kd_kiosk, jenis_cetak, start_date, end_date, paging = new { draw = 3, start, length, searchValue, sortColumn, sortDirection } };

    [Fact]
    public async Task Print_report_shows_the_latest_print_per_form_filtered_searched_sorted_and_paged()
    {
        var admin = await app.ClientAs("admin");
        var (a, b) = (await Kiosk(admin), await Kiosk(admin));
        (await Seed.Upload(admin, "Print", new[]
        {
            new { kd_kiosk = a, no_blangko = "B1", no_certificate = "old", created_at = new DateTime(2026, 3, 1, 10, 0, 0), jenis_cetak = "Baru" },
            new { kd_kiosk = a, no_blangko = "B1", no_certificate = "new", created_at = new DateTime(2026, 3, 2, 10, 0, 0), jenis_cetak = "Baru" },
            new { kd_kiosk = a, no_blangko = "B2", no_certificate = "c2", created_at = new DateTime(2026, 3, 5, 23, 0, 0), jenis_cetak = (string)null },
            new { kd_kiosk = b, no_blangko = "B1", no_certificate = "c3", created_at = new DateTime(2026, 3, 3, 10, 0, 0), jenis_cetak = "Ulang" },
        })).EnsureSuccessStatusCode();

        // Both report routes are run through the same assertions, so they must give identical
        // results.
        foreach (var route in new[] { "svc/Prints/GetDataPaging", "svc/Prints/GetDataPagingByKdKiosk" })
        {
            async Task<JToken> Get(object body) => await Read(await admin.PostAsync(route, Json(body)));
            static string Rows(JToken page) => string.Join(",", page["data"].Select(r => $"{r["no_blangko"]}:{r["no_certificate"]}:{r["jenis_cetak"]}"));

            var all = await Get(Report(kd_kiosk: a));
            // Kiosk a has two B1 rows, and only the one with the later created_at ("new") is
            // listed. A null jenis_cetak is shown as "Ada".
            Assert.Equal("B1:new:Baru,B2:c2:Ada", Rows(all));
            Assert.Equal((3, 2), ((int)all["draw"], (int)all["recordsFiltered"]));
            // Rows are joined with kiosk location data, and created_at is rendered as day, short
            // month name, year and time.
            Assert.Equal(("Jawa Barat", "Jl. " + a, "02 Mar 2026 10:00:00"), ((string)all["data"][0]["province"], (string)all["data"][0]["address"], (string)all["data"][0]["created_at_formatted"]));

            // The jenis_cetak filter matches regardless of case.
            Assert.Equal("B1:new:Baru", Rows(await Get(Report(kd_kiosk: a, jenis_cetak: "BARU"))));
            // Searching the lower-cased kiosk code still finds kiosk a. The B2 row made at 23:00
            // on the end day is inside the range, so the end bound covers that whole day. Kiosk
            // a's latest B1 falls before the start and is left out.
            Assert.Equal("B2:c2:Ada", Rows(await Get(Report(searchValue: a.ToLower(), start_date: new DateTime(2026, 3, 3), end_date: new DateTime(2026, 3, 5)))));
            // With a descending sort the order is B2, B1. Skipping 1 and taking 1 returns B1,
            // while recordsFiltered still counts both rows.
            var paged = await Get(Report(kd_kiosk: a, sortDirection: "desc", start: 1, length: 1));
            Assert.Equal(("B1:new:Baru", 2), (Rows(paged), (int)paged["recordsFiltered"]));
        }
    }

    [Fact]
    public async Task Print_report_shows_an_engineer_only_the_kiosks_of_their_access_group()
    {
        var admin = await app.ClientAs("admin");
        // A fresh engineer starts with no kiosks, and only kiosk a is then added to their access.
        var engineer = await app.AddUser($"eng-{Guid.NewGuid():N}@kiosk.example", "secret", "Engineer");
        var (a, b) = (await Kiosk(admin), await Kiosk(admin));
        (await Seed.Upload(admin, "Print", new[] { a, b }.Select(kd => new { kd_kiosk = kd, no_blangko = "B1", created_at = DateTime.Now }))).EnsureSuccessStatusCode();
        (await admin.PostAsync("svc/Engineers/AddKiosk", Json(new { engineer.user_id, kd_kiosk = a }))).EnsureSuccessStatusCode();

        foreach (var route in new[] { "svc/Prints/GetDataPaging", "svc/Prints/GetDataPagingByKdKiosk" })
        {
            var page = await Read(await admin.PostAsync(route, Json(Report(user_id: engineer.user_id))));
            // Given the engineer's user_id, each report route shows one record, from kiosk a, even
            // though kiosk b has the same form.
            Assert.Equal((1, a), ((int)page["recordsTotal"], (string)page["data"].Single()["kd_kiosk"]));
        }
    }
}
