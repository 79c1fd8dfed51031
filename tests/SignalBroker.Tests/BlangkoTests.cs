/*
 * Exercises a kiosk's form (blangko) routes over HTTP and checks both the replies and the stored
 * rows. Codes joins form codes to compare order, Answer joins a JSON object's values, and Queue
 * reads the kiosk's rows straight from the database as code:status:seq. The tests cover listing
 * and checking, cancelling and updating with the queue moving up, paging,
 * create/read/update/delete including an id range, and checking new codes.
 */
using System.Net;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json.Linq;
using Xunit;
using static SignalBroker.Tests.AppFixture;

namespace SignalBroker.Tests;

[Collection("app")]
public class BlangkoTests(AppFixture app)
{
    static string Codes(JToken rows) => string.Join(",", rows.Select(r => (string)r["kd_blangko"]));

    /// <summary>
    /// Values come out in the object's property order, so a reply of code, status and message reads
    /// as 404|False|Kiosk notfound; Newtonsoft prints booleans as True and False, and reordering or
    /// adding a property changes every expected string.
    /// </summary>
    static async Task<string> Answer(HttpResponseMessage response)
    {
        var body = await Read(response);
        return string.Join("|", ((JObject)body).Properties().Select(p => (string)p.Value));
    }

    /// <summary>
    /// Ordering by code rather than seq keeps the entries in a fixed order, so seq changes show up
    /// inside each entry.
    /// </summary>
    Task<string> Queue(string kd) => app.Db(async db => string.Join(",", await db.BLANGKOs.Where(b => b.kd_kiosk == kd)
        .OrderBy(b => b.kd_blangko).Select(b => b.kd_blangko + ":" + b.status + ":" + b.seq).ToListAsync()));

    [Fact]
    public async Task A_kiosk_lists_its_available_forms_in_queue_order_and_checks_each_status()
    {
        var client = await app.ClientAs("admin");
        // papers sets the printer's sheet count; null gives a kiosk without a printer and 0 gives
        // one with no paper, both used by the check cases below.
        var kd = await Kiosk(client, papers: 3);
        var (noPrinter, empty) = (await Kiosk(client, papers: null), await Kiosk(client, papers: 0));
        await Seed.Forms(client, kd, ("B" + kd, 2), ("C" + kd, 1), ("D" + kd, 3), ("E" + kd, 4), ("A" + kd, 2));

        // Only the two status-2 forms are listed, and B comes before A even though A sorts first,
        // so the list follows queue position rather than code.
        Assert.Equal($"B{kd},A{kd}", Codes(await Read(await client.GetAsync($"svc/Blangko/GetList/{kd}"))));
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync("svc/Blangko/GetList/NOKIOSK")).StatusCode);

        // The kiosk, printer and paper cases pass a form code that does not exist yet still get
        // their own message, so those checks run before the form lookup; after that, statuses 1 to
        // 4 answer not registered, available, used and a 500 Error. Messages must match exactly,
        // spelling included.
        foreach (var (kiosk, form, answer) in new[]
        {
            ("NOKIOSK", "A", "404|False|Kiosk notfound"), (noPrinter, "A", "404|False|Printer notfound"), (empty, "A", "404|False|Paper empety"),
            (kd, "Z" + kd, "404|False|Blangko not found"), (kd, "C" + kd, "200|False|Blangko not register"), (kd, "A" + kd, "200|True|Blangko available"),
            (kd, "D" + kd, "200|False|Blangko already used"), (kd, "E" + kd, "500|False|Error"),
        })
            Assert.Equal(answer, await Answer(await client.PostAsync("svc/Blangko/Check", Json(new { kd_kiosk = kiosk, kd_blangko = form }))));
    }

    [Fact]
    public async Task Cancelling_a_form_moves_the_queue_up_and_takes_a_sheet()
    {
        var client = await app.ClientAs("admin");
        var kd = await Kiosk(client, papers: 5);
        await Seed.Forms(client, kd, ("A" + kd, 2), ("B" + kd, 2), ("C" + kd, 2));
        var id = await app.Db(db => db.BLANGKOs.Where(b => b.kd_blangko == "A" + kd).Select(b => b.id).SingleAsync());

        var edit = new { id, kd_kiosk = kd, kd_blangko = "A" + kd, description = "Rusak", updated_by = "op1" };
        // Cancelling A sets status 4, stores the description, writes updated_by into both used_by
        // and updated_by, and takes one sheet, so 5 papers become 4.
        Assert.Equal(HttpStatusCode.NoContent, (await client.PostAsync($"svc/Blangko/Edit/{id}", Json(edit))).StatusCode);
        // A keeps seq 1 while B and C now hold seq 1 and 2, so the forms still queued close the
        // gap.
        Assert.Equal($"A{kd}:4:1,B{kd}:2:1,C{kd}:2:2", await Queue(kd));
        var (form, papers) = await app.Db(async db => (await db.BLANGKOs.FindAsync(id), await db.PRINTERs.Where(p => p.kd_kiosk == kd).Select(p => p.papers_qty).SingleAsync()));
        Assert.Equal(("Rusak", "op1", "op1", 4), (form.description, form.used_by, form.updated_by, papers));

        // A route id that differs from the body id is refused with 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsync($"svc/Blangko/Edit/{id + 1}", Json(edit))).StatusCode);
        // With matching ids but another form's code, the edit finds no such form and answers 404.
        Assert.Equal(HttpStatusCode.NotFound, (await client.PostAsync($"svc/Blangko/Edit/{id}", Json(new { id, kd_kiosk = kd, kd_blangko = "B" + kd }))).StatusCode);

        // A kiosk without a printer row has no sheet count to take from.
        var bare = await Kiosk(client);
        await Seed.Forms(client, bare, ("A" + bare, 2));
        var bareId = await app.Db(db => db.BLANGKOs.Where(b => b.kd_blangko == "A" + bare).Select(b => b.id).SingleAsync());
        Assert.Equal(HttpStatusCode.NoContent, (await client.PostAsync($"svc/Blangko/Edit/{bareId}", Json(new { id = bareId, kd_kiosk = bare, kd_blangko = "A" + bare }))).StatusCode);
    }

    [Fact]
    public async Task Updating_a_form_moves_the_queue_up_and_the_queue_can_be_reordered()
    {
        var client = await app.ClientAs("admin");
        var kd = await Kiosk(client);
        await Seed.Forms(client, kd, ("A" + kd, 2), ("B" + kd, 2), ("C" + kd, 2));

        // used_by receives the kiosk code here, whereas Edit copied updated_by into used_by.
        var update = new { kd_kiosk = kd, status = 3, description = "Terpakai", used_by = kd, updated_by = "op1" };
        Assert.Equal(HttpStatusCode.NoContent, (await client.PostAsync($"svc/Blangko/UpdateBlangko/A{kd}", Json(update))).StatusCode);
        // This shifts the queue the same way a cancel does: A keeps seq 1 with status 3, and the
        // forms behind it move up.
        Assert.Equal($"A{kd}:3:1,B{kd}:2:1,C{kd}:2:2", await Queue(kd));
        Assert.Equal("Terpakai", (string)(await Read(await client.GetAsync($"svc/Blangko/GetBlangkoByKdBlangko/A{kd}")))["description"]);
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsync($"svc/Blangko/UpdateBlangko/Z{kd}", Json(update))).StatusCode);

        // Z names no form of this kiosk and is passed over without failing the call; the reply
        // carries a False flag even so, and the test pins that exact triple.
        var seq = new { kd_kiosk = kd, data_blangko = new[] { new { kd_blangko = "B" + kd, seq = 5 }, new { kd_blangko = "C" + kd, seq = 4 }, new { kd_blangko = "Z" + kd, seq = 1 } } };
        Assert.Equal("200|False|Seq Blangko updated", await Answer(await client.PostAsync("svc/Blangko/UpdateSeqBlangko", Json(seq))));
        // C now queues ahead of B because its seq 4 is lower than B's 5, and A no longer appears
        // because it is used.
        Assert.Equal($"C{kd},B{kd}", Codes(await Read(await client.GetAsync($"svc/Blangko/GetList/{kd}"))));
    }

    [Fact]
    public async Task The_form_table_of_a_kiosk_is_searched_sorted_and_paged()
    {
        var client = await app.ClientAs("admin");
        var kd = await Kiosk(client);
        await Seed.Forms(client, kd, ("A" + kd, 1), ("B" + kd, 2), ("C" + kd, 3), ("D" + kd, 4));

        // searchValue=null arrives as the text null and filters nothing, since recordsFiltered
        // equals recordsTotal; sorting D,C,B,A descending, skipping one and taking two leaves C
        // then B, with statuses 3 and 2 shown as Terpakai and Tersedia.
        var page = await Read(await client.GetAsync($"svc/Blangko/GetDataPaging/{kd}?draw=4&start=1&length=2&searchValue=null&sortColumn=kd_blangko&sortDirection=desc"));
        Assert.Equal((4, 4, 4), ((int)page["draw"], (int)page["recordsTotal"], (int)page["recordsFiltered"]));
        Assert.Equal("Terpakai,Tersedia", string.Join(",", page["data"].Select(r => (string)r["status_text"])));
        Assert.Equal($"C{kd},B{kd}", Codes(page["data"]));

        // Only the status-1 form matches while recordsTotal stays 4, so the total is counted
        // before the filter is applied.
        var found = await Read(await client.GetAsync($"svc/Blangko/GetDataPaging/{kd}?searchValue=BELUM&getAllData=true"));
        Assert.Equal((4, 1, $"A{kd}"), ((int)found["recordsTotal"], (int)found["recordsFiltered"], Codes(found["data"])));
    }

    [Fact]
    public async Task Forms_are_created_read_updated_and_deleted_one_by_one_or_by_id_range()
    {
        var client = await app.ClientAs("admin");
        var kd = await Kiosk(client, papers: 1);
        // An explicit id near int.MaxValue (2,147,483,647) for the row loaded through Upload,
        // which the range delete below targets by number.
        const int top = 2_100_000_000;
        (await Seed.Upload(client, "Blangko", new[] { new { id = top, kd_kiosk = kd, kd_blangko = "A" + kd, status = 1 } })).EnsureSuccessStatusCode();

        var created = await client.PostAsync("svc/Blangko/PostDataBlangko", Json(new { kd_kiosk = kd, kd_blangko = "B" + kd, status = 1, seq = 1 }));
        var id = (int)(await Read(created))["id"];
        Assert.Equal(HttpStatusCode.Created, created.StatusCode);
        Assert.EndsWith($"/svc/Blangko/GetDataBlangkoById/{id}", created.Headers.Location.ToString());
        Assert.Equal("B" + kd, (string)(await Read(await client.GetAsync($"svc/Blangko/GetDataBlangkoById/{id}")))["kd_blangko"]);
        // Numbered by the database, so the next ordinary insert does not clash.
        Assert.Equal("Refill Paper success", (string)(await Read(await client.PostAsync("svc/Kiosks/RefillPaperSingle", Json(new { kd_kiosk = kd, start_number = "S" + kd }))))["message"]);
        Assert.Equal(id + 1, await app.Db(db => db.BLANGKOs.Where(b => b.kd_blangko == "S" + kd).Select(b => b.id).SingleAsync()));
        Assert.Equal(3, (await Read(await client.GetAsync("svc/Blangko"))).Count(b => (string)b["kd_kiosk"] == kd));

        var put = await Read(await client.PutAsync("svc/Blangko/PutDataBlangko", Json(new { id, kd_kiosk = kd, kd_blangko = "B" + kd, status = 2, seq = 3, created_by = "op1" })));
        Assert.Equal((2, 3, "op1"), ((int)put["status"], (int)put["seq"], (string)put["created_by"]));
        var missing = await client.PutAsync("svc/Blangko/PutDataBlangko", Json(new { id = top + 7 }));
        // A missing id gives 404 with a bare text body rather than JSON.
        Assert.Equal((HttpStatusCode.NotFound, "Data not found"), (missing.StatusCode, await missing.Content.ReadAsStringAsync()));

        Assert.Equal(HttpStatusCode.NoContent, (await client.DeleteAsync($"svc/Blangko/DeleteDataBlangko/{id}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await client.DeleteAsync($"svc/Blangko/DeleteDataBlangko/{id}")).StatusCode);
        // The range from top to top + 1 removes the uploaded A, and the lookups that follow miss
        // it both by code and by id.
        Assert.Equal(HttpStatusCode.NoContent, (await client.DeleteAsync($"svc/Blangko/DeleteRangeByIdDataBlangko/{top}/{top + 1}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"svc/Blangko/GetBlangkoByKdBlangko/A{kd}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"svc/Blangko/GetDataBlangkoById/{top}")).StatusCode);
    }

    [Fact]
    public async Task A_new_form_code_is_refused_when_stored_else_Veldavia_says_whether_it_is_available()
    {
        var client = await app.ClientAs("admin");
        var kd = await Kiosk(client);
        await Seed.Forms(client, kd, ("S" + kd, 1));
        // Rows whose code starts with BLK000 are removed first, so an earlier run cannot make
        // those codes count as stored and hide the outside answer.
        await app.Db(db => db.BLANGKOs.Where(b => b.kd_blangko.StartsWith("BLK000")).ExecuteDeleteAsync());

        async Task<string> ByKiosk(string kiosk, string code) =>
            await Answer(await client.PostAsync("svc/Blangko/CheckBlangkoByKiosk", Json(new { kd_kiosk = kiosk, kd_blangko = code })));
        async Task<string> ByService(string code) => await Answer(await client.GetAsync($"svc/Blangko/CheckBlangko/{code}"));

        var stored = $"S{kd}|False|Kode blangko sudah di input pada KIOSK : {kd}";
        // A stored code is refused with the name of the kiosk that holds it, and the same answer
        // comes back when a different kiosk asks.
        Assert.Equal(stored, await ByService("S" + kd));
        Assert.Equal(stored, await ByKiosk("KSK001", "S" + kd));

        // Codes that are not stored are answered by the outside availability check: BLK0001 and
        // BLK0003 pass while BLK0002 is refused, and each code is echoed back as the first value.
        Assert.Equal("BLK0001|True|Kode blangko tersedia.", await ByService("BLK0001"));
        Assert.Equal("BLK0002|False|Kode blangko tidak tersedia!", await ByService("BLK0002"));
        Assert.Equal("BLK0003|True|Kode blangko tersedia.", await ByKiosk("KSK001", "BLK0003"));
        // An unknown kiosk gets an empty code and message with a False flag, because Answer
        // renders null or empty values as empty parts.
        Assert.Equal("|False|", await ByKiosk("NOKIOSK", "BLK0001"));
    }
}
