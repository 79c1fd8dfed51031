/*
 * Drives the kiosk endpoints end to end. It covers creation and refusal of a taken code, lists,
 * paged grids, filters by branch and role, edits and status changes pushed over the SignalR hub,
 * hardware and health rows, toner and paper refills, detail bundles, access rows and not-found
 * answers. The class also holds the static helpers Get, Post, Branch and Msg that
 * KioskMasterDataTests imports, while Json, Read, Code and Kiosk come from AppFixture. All tests
 * share one fixture and database, so each makes its own codes and asserts only on its own rows.
 * Rows that no endpoint exposes are seeded or read through app.Db.
 */
using System.Collections.Concurrent;
using System.Net;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json.Linq;
using SignalBroker.Models;
using Xunit;
using static SignalBroker.Tests.AppFixture;

namespace SignalBroker.Tests;

[Collection("app")]
public class KiosksTests(AppFixture app)
{
    /// <summary>
    /// These helpers only send the request and parse the body with Read. They never check the HTTP
    /// status, so tests that care about a status use the raw client calls.
    /// </summary>
    internal static async Task<JToken> Get(HttpClient c, string url) => await Read(await c.GetAsync(url));
    internal static async Task<JToken> Post(HttpClient c, string url, object body) => await Read(await c.PostAsync(url, Json(body)));
    /// <summary>
    /// Field names are matched case-insensitively because the routes name the code kd_kiosk,
    /// kiosksDesc or KIOSK_ID. Nulls are dropped and the rest sorted, so two kiosks returned in
    /// either order give the same array.
    /// </summary>
    static string[] Codes(JToken list, string field = "kd_kiosk") => list.Select(k => (string)((JObject)k).GetValue(field, StringComparison.OrdinalIgnoreCase)).Where(k => k != null).OrderBy(k => k).ToArray();

    /// <summary>A branch through svc/Branches, its type set through AutoBranch.</summary>
    internal static async Task Branch(HttpClient c, string id, int type, string parent = null)
    {
        // Neither response is checked. Later tests rely on the stored name "Kantor " + id, which
        // GetKIOSKsByUserId returns as branchNameKers.
        await c.PostAsync("svc/Branches", Json(new { branch_id = id, parent_id = parent, branch_name = "Kantor " + id }));
        await c.PostAsync("svc/Branches/AutoBranch", Json(new { branch_id = id, branch_type = type }));
    }

    [Fact]
    public async Task Create_refuses_a_taken_code_and_the_lists_grid_and_branch_filter_find_live_kiosks()
    {
        var c = await app.ClientAs("admin");
        var branch = Code("B");
        await Branch(c, branch, 3);
        var kd = await Kiosk(c, branch);
        // A taken code is refused inside the body with code 200, status false and a message, not
        // with an error status.
        var again = await Post(c, "svc/Kiosks", new { kd_kiosk = kd });
        Assert.Equal((200, false, "KD Kiosk already exist"), ((int)again["code"], (bool)again["status"], (string)again["message"]));

        var kiosk = (await Get(c, "svc/Kiosks")).Single(k => (string)k["kd_kiosk"] == kd);
        // A new kiosk starts with status 0 and a server-made client_id of 32 upper-case hex
        // characters.
        Assert.Equal(0, (int)kiosk["status"]);
        Assert.Matches("^[0-9A-F]{32}$", (string)kiosk["client_id"]);
        Assert.Equal(kd, (string)(await Get(c, $"svc/Kiosks/{kiosk["id"]}"))["kd_kiosk"]);
        Assert.Equal(HttpStatusCode.NotFound, (await c.GetAsync("svc/Kiosks/0")).StatusCode);
        // The branch/type route lists the kiosk for type 3, the type set on its branch, and
        // returns nothing for type 2.
        Assert.Equal(new[] { kd }, Codes(await Get(c, $"svc/Kiosks/{branch}/3")));
        Assert.Empty(await Get(c, $"svc/Kiosks/{branch}/2"));

        // draw is echoed back, and the lower-cased code still finds the kiosk.
        var grid = await Get(c, $"svc/Kiosks/GetDataPaging?draw=4&searchValue={kd.ToLower()}&sortColumn=kd_kiosk&sortDirection=asc&start=0&length=10");
        Assert.Equal((4, 1), ((int)grid["draw"], (int)grid["recordsFiltered"]));
        Assert.Equal("Tidak Aktif", (string)grid["data"].Single()["status_text"]);
        // Searching the status display text also finds the kiosk, so the search covers derived
        // columns too.
        Assert.Contains(kd, Codes((await Get(c, "svc/Kiosks/GetDataPaging?searchValue=tidak%20aktif&getAllData=true"))["data"]));

        // Once deleted_flag is set directly, the kiosk drops out of both the list and the
        // branch/type route.
        await app.Db(async db => { (await db.KIOSKs.SingleAsync(k => k.kd_kiosk == kd)).deleted_flag = true; return await db.SaveChangesAsync(); });
        Assert.DoesNotContain(kd, Codes(await Get(c, "svc/Kiosks")));
        Assert.Empty(await Get(c, $"svc/Kiosks/{branch}/3"));
    }

    [Fact]
    public async Task Edit_and_status_changes_are_stored_and_pushed_to_the_dashboard()
    {
        var c = await app.ClientAs("sa");
        var kd = await Kiosk(c);
        var id = (int)(await Get(c, "svc/Kiosks")).Single(k => (string)k["kd_kiosk"] == kd)["id"];
        // Pushes are queued as "a|b". Next waits at most 10000 ms and returns null on timeout, so
        // a push that never arrives fails the Equal instead of hanging.
        var pushed = new BlockingCollection<string>();
        await using var hub = app.HubClient();
        hub.On<string, string>("RefreshDashboard", (a, b) => pushed.Add(a + "|" + b));
        // The hub is started before any edit, so no push can arrive before the handler is
        // listening.
        await hub.StartAsync();
        string Next() => pushed.TryTake(out var m, 10000) ? m : null;

        Assert.Equal(HttpStatusCode.BadRequest, (await c.PostAsync($"svc/Kiosks/Edit/{id}", Json(new { id = id + 1, kd_kiosk = kd }))).StatusCode);
        // The ids match but no kiosk 0 exists, so this request answers 404 rather than 400.
        Assert.Equal(HttpStatusCode.NotFound, (await c.PostAsync("svc/Kiosks/Edit/0", Json(new { id = 0, kd_kiosk = kd }))).StatusCode);
        // A successful edit stores the location and pushes "<code>|Edit" to RefreshDashboard.
        Assert.Equal(HttpStatusCode.NoContent, (await c.PostAsync($"svc/Kiosks/Edit/{id}", Json(new { id, kd_kiosk = kd, location = "Hall", status = 0 }))).StatusCode);
        Assert.Equal("Hall", (string)(await Get(c, $"svc/Kiosks/{id}"))["location"]);
        Assert.Equal(kd + "|Edit", Next());

        // GetStatus and SetStatus use different wording. The kiosk starts inactive, and each
        // SetStatus flips it: the first call activates it and pushes Active, the second
        // deactivates it and pushes Inactive.
        Assert.Equal("Kiosk non active", (string)(await Get(c, $"svc/Kiosks/GetStatus/{kd}"))["message"]);
        Assert.Equal("Kiosk Active", (string)(await Post(c, "svc/Kiosks/SetStatus", new { kd_kiosk = kd }))["message"]);
        Assert.Equal(kd + "|Active", Next());
        Assert.Equal("Kiosk active", (string)(await Get(c, $"svc/Kiosks/GetStatus/{kd}"))["message"]);
        Assert.Equal("Kiosk Inactive", (string)(await Post(c, "svc/Kiosks/SetStatus", new { kd_kiosk = kd }))["message"]);
        Assert.Equal(kd + "|Inactive", Next());
        // Unknown codes report 404 in the body's code field.
        Assert.Equal(404, (int)(await Get(c, "svc/Kiosks/GetStatus/NOPE"))["code"]);
        Assert.Equal(404, (int)(await Post(c, "svc/Kiosks/SetStatus", new { kd_kiosk = "NOPE" }))["code"]);

        // Status 1 activates every kiosk and pushes "All|Active all kiosk". It also writes a
        // logger row whose message is the remark, which contains this test's code so the row can
        // be found with SingleAsync.
        var all = await Post(c, "svc/Kiosks/ActiveInactive", new { status = 1, remark = "open " + kd, created_by = "tester" });
        Assert.Equal("Active all kiosk", (string)all["message"]);
        Assert.Equal("All|Active all kiosk", Next());
        Assert.Equal("Kiosk active", (string)(await Get(c, $"svc/Kiosks/GetStatus/{kd}"))["message"]);
        var log = await app.Db(db => db.LOGGERs.SingleAsync(l => l.message == "open " + kd));
        Assert.Equal(("KIOSK ALL", "Kiosks Active all", "tester"), (log.client_id, log.module, log.created_by));
    }

    [Fact]
    public async Task Hardware_rows_are_created_once_then_updated_and_health_updates_need_a_row()
    {
        var c = await app.ClientAs("engineer");
        var kd = await Kiosk(c);
        // Each hardware route keeps one row per kiosk. The first post creates it (201) and the
        // second updates it (200), and the message wording differs per route, for example "Update
        // CPU success".
        var steps = new (string path, string create, string update, object first, object second)[]
        {
            ("Printer", "Create Printer success", "Update printer success", new { kd_kiosk = kd, printer_name = "P1" }, new { kd_kiosk = kd, printer_name = "P2", papers_qty = 7 }),
            ("Cpu", "Create Cpu success", "Update CPU success", new { kd_kiosk = kd, processor = "i3" }, new { kd_kiosk = kd, processor = "i5" }),
            ("Webcam", "Create Webcam success", "Update Webcam success", new { kd_kiosk = kd, device_name = "W1" }, new { kd_kiosk = kd, device_name = "W2" }),
            ("Utilization", "Create Utilization success", "Update Utilization success", new { kd_kiosk = kd, cpu = 10 }, new { kd_kiosk = kd, cpu = 20 }),
        };
        foreach (var s in steps)
        {
            var first = await Post(c, "svc/Kiosks/" + s.path, s.first);
            Assert.Equal((201, s.create), ((int)first["code"], (string)first["message"]));
            var second = await Post(c, "svc/Kiosks/" + s.path, s.second);
            Assert.Equal((200, s.update), ((int)second["code"], (string)second["message"]));
        }
        // The dashboard detail shows the second set of values.
        var d = await Get(c, $"svc/Kiosks/GetDetailsKioskDashboard/{kd}");
        Assert.Equal(("P2", 7, "i5", "W2", 20), ((string)d["printer"]["printer_name"], (int)d["printer"]["papers_qty"],
            (string)d["cpu"]["processor"], (string)d["webcam"]["device_name"], (int)d["utilization"]["cpu"]));
        // The update did not add a second printer row.
        Assert.Equal(1, await app.Db(db => db.PRINTERs.CountAsync(p => p.kd_kiosk == kd)));

        // svc/Utilization only updates the row created above. For an unknown kiosk it answers with
        // code 404 in the body.
        var health = await Post(c, "svc/Utilization", new { kd_kiosk = kd, cpu = 55, ram = 40, status_webcam = "OK" });
        Assert.Equal((200, "Update Utilization success"), ((int)health["code"], (string)health["message"]));
        var row = (await Get(c, "svc/Utilization")).Single(u => (string)u["kd_kiosk"] == kd);
        Assert.Equal((55, 40, "OK"), ((int)row["cpu"], (int)row["ram"], (string)row["status_webcam"]));
        Assert.Equal(404, (int)(await Post(c, "svc/Utilization", new { kd_kiosk = "NOPE" }))["code"]);
    }

    [Fact]
    public async Task Refills_record_toner_paper_and_blank_forms_for_the_kiosks_printer()
    {
        var c = await app.ClientAs("admin");
        var kd = await Kiosk(c);
        // A created_by unique to this test lets the logger count below see only this test's
        // refills.
        var by = "t" + kd;
        await Post(c, "svc/Kiosks/Printer", new { kd_kiosk = kd, printer_name = "P1" });
        // This update gives the printer black serial OLD and level 12. RefillToner then copies
        // them onto the new toner row as serial_number_before and remaining_toner, and writes NEW
        // and 100 back to the printer.
        await Post(c, "svc/Kiosks/Printer", new { kd_kiosk = kd, printer_name = "P1", sn_black = "OLD", toner_black = 12 });

        var toner = await Post(c, "svc/Kiosks/RefillToner", new { kd_kiosk = kd, color = "Black", serial_number_toner = "NEW", toner_percentage = 100, created_by = by });
        Assert.Equal("Refill Toner success", (string)toner["message"]);
        Assert.Equal(404, (int)(await Post(c, "svc/Kiosks/RefillToner", new { kd_kiosk = "NOPE", color = "Black" }))["code"]);
        var t = await app.Db(db => db.TONERs.SingleAsync(x => x.kd_kiosk == kd));
        Assert.Equal(("OLD", 12, "NEW", 100, "P1"), (t.serial_number_before, t.remaining_toner, t.serial_number_toner, t.toner_percentage, t.printer_name));

        // RefillPaper builds each form code from start_char and a number that keeps the zero
        // padding. F0001 to F0004 gives four forms with status 1 and no seq, even though
        // amount_added says 3.
        var paper = new { kd_kiosk = kd, gramation = 80, amount_added = 3, start_char = "F", start_number = "0001", end_char = "F", end_number = "0004", created_by = by };
        Assert.Equal("Refill Paper success", (string)(await Post(c, "svc/Kiosks/RefillPaper", paper))["message"]);
        // RefillPaper2 reads start_number as a "from-to" range and prefixes start_char, so 10-12
        // gives F10, F11 and F12.
        Assert.Equal("Refill Paper success", (string)(await Post(c, "svc/Kiosks/RefillPaper2", paper with { start_number = "10-12" }))["message"]);
        // Each single refill adds one form with status 2, and seq runs 0 then 1.
        foreach (var single in new[] { "S1", "S2" })
            Assert.Equal("Refill Paper success", (string)(await Post(c, "svc/Kiosks/RefillPaperSingle", new { kd_kiosk = kd, start_number = single, created_by = by }))["message"]);

        var forms = await app.Db(db => db.BLANGKOs.Where(b => b.kd_kiosk == kd).OrderBy(b => b.id).ToListAsync());
        Assert.Equal(new[] { "F0001:1:", "F0002:1:", "F0003:1:", "F0004:1:", "F10:1:", "F11:1:", "F12:1:", "S1:2:0", "S2:2:1" }, forms.Select(b => $"{b.kd_blangko}:{b.status}:{b.seq}"));
        var printer = await app.Db(db => db.PRINTERs.SingleAsync(p => p.kd_kiosk == kd));
        // The three forms that RefillPaper2 made, then one more for each single refill.
        Assert.Equal((5, "NEW", 100), (printer.papers_qty, printer.sn_black, printer.toner_black));
        // Each of the four refill calls writes one paper row. The first row keeps the form range
        // and gramation, and the second row's remaining_paper of 4 equals the four forms the first
        // refill made.
        var papers = await app.Db(db => db.PAPERs.Where(p => p.kd_kiosk == kd).OrderBy(p => p.id).ToListAsync());
        Assert.Equal((4, "F0001", "F0004", 80, 4), (papers.Count, papers[0].start_kd_blangko, papers[0].end_kd_blangko, papers[0].gramation, papers[1].remaining_paper));
        // One toner log plus four paper logs make five. The refill for the unknown code had no
        // created_by, so it is not counted.
        Assert.Equal(5, await app.Db(db => db.LOGGERs.CountAsync(l => l.created_by == by && (l.module == "Kiosk Paper" || l.module == "Kiosk Toner"))));
    }

    [Fact]
    public async Task Detail_bundles_carry_prints_toner_counts_forms_and_the_kiosks_staff()
    {
        var c = await app.ClientAs("user");
        var kd = await Kiosk(c);
        await Post(c, "svc/Kiosks/Printer", new { kd_kiosk = kd, printer_name = "P1" });
        await Post(c, "svc/Kiosks/RefillToner", new { kd_kiosk = kd, color = "Black", serial_number_toner = "T" + kd, toner_percentage = 90 });
        await Post(c, "svc/Kiosks/RefillPaperSingle", new { kd_kiosk = kd, start_number = "D" + kd });
        await app.Db(db =>
        {
            // Three print rows carry this kiosk's black serial, and the last one is marked
            // deleted.
            foreach (var deleted in new[] { false, false, true })
                db.PRINTs.Add(new PRINT { kd_kiosk = kd, sn_black = "T" + kd, sn_cyan = "C1", is_deleted = deleted, created_at = DateTime.Now });
            return db.SaveChangesAsync();
        });
        var engineer = await app.AddUser($"eng-{kd}@kiosk.example", "x", "engineer");
        await Post(c, "svc/Engineers/AddKiosk", new { kd_kiosk = kd, user_id = engineer.user_id, created_by = "tester" });

        var d = await Get(c, $"svc/Kiosks/Details/{kd}");
        // In toners2, jumlah_cetak counts all three prints with the black serial, the deleted one
        // included, while prints lists only the two that are not deleted.
        var black = d["toners2"].Single();
        Assert.Equal(("Black", 3), ((string)black["color"], (int)black["jumlah_cetak"]));
        // The formatted time has the shape of a two-digit day, a three-letter month, a four-digit
        // year and hh:mm:ss.
        Assert.Matches(@"^\d\d [A-Z][a-z]{2} \d{4} \d\d:\d\d:\d\d$", (string)black["created_at_formatted"]);
        // No CPU row was made, yet cpu comes back as an object whose id is 0.
        Assert.Equal((kd, 2, 1, 1, 1, 0), ((string)d["kiosk"]["kd_kiosk"], d["prints"].Count(), d["toners"].Count(), d["papers"].Count(), d["blangkos"].Count(), (int)d["cpu"]["id"]));
        Assert.Equal(engineer.email, (string)d["pic"].Single()["email"]);

        // This grid names its count totalRecords, and it formats created_at the same way as
        // Details.
        var grid = await Get(c, $"svc/Toner/GetDataPaging/{kd}?searchValue=black&sortColumn=color&sortDirection=asc&length=10");
        Assert.Equal((1, 3), ((int)grid["totalRecords"], (int)grid["data"].Single()["jumlah_cetak"]));
        Assert.Equal((string)black["created_at_formatted"], (string)grid["data"][0]["created_at_formatted"]);
        Assert.Contains("T" + kd, Codes(await Get(c, "svc/Toner"), "serial_number_toner"));

        // The other three detail routes share the shape, but they leave toners2 as JSON null and
        // list prints the same way.
        foreach (var path in new[] { "GetDetailsKiosks", "GetDetailsMaintenance", "GetDetailsKioskDashboard" })
        {
            var other = await Get(c, $"svc/Kiosks/{path}/{kd}");
            Assert.Equal((kd, "P1", 2, engineer.user_id), ((string)other["kiosk"]["kd_kiosk"], (string)other["printer"]["printer_name"], other["prints"].Count(), (string)other["pic"].Single()["user_id"]));
            Assert.Equal(JTokenType.Null, other["toners2"].Type);
        }
    }

    [Fact]
    public async Task Kiosk_lists_follow_the_users_role_branch_and_access_rows()
    {
        var c = await app.ClientAs("admin");
        // Region is type 2 and office is type 3 under it. Head is type 1, and other is a type 3
        // branch with no parent. k1 is in office and k2 is in other.
        string head = Code("H"), region = Code("R"), office = Code("O"), other = Code("X");
        await Branch(c, head, 1);
        await Branch(c, region, 2);
        await Branch(c, office, 3, region);
        await Branch(c, other, 3);
        var k1 = await Kiosk(c, office);
        var k2 = await Kiosk(c, other);
        // Users are placed in office unless another branch is given.
        Task<USER> U(string role, string branch = null) => app.AddUser($"{role}-{Guid.NewGuid():N}@kiosk.example", "x", role, branch_id: branch ?? office);
        var (admin, user, engineer, verifikator, sa) = (await U("admin"), await U("user"), await U("engineer"), await U("verifikator"), await U("sa"));
        var regional = await U("user", region);
        // GetDataKiosk looks access rows up by the upper-cased user_id.
        engineer.user_id = engineer.user_id.ToUpper();
        // Both the local object and the stored row get the upper-cased id, so later calls and the
        // database agree.
        await app.Db(db => db.USERs.Where(u => u.id == engineer.id).ExecuteUpdateAsync(u => u.SetProperty(x => x.user_id, engineer.user_id)));
        Assert.Equal(201, (int)(await Post(c, "svc/Engineers/AddKiosk", new { kd_kiosk = k2, user_id = engineer.user_id }))["code"]);
        string[] only1 = [k1], only2 = [k2];
        void All(string[] codes) { Assert.Contains(k1, codes); Assert.Contains(k2, codes); }

        // Results by role: admin sees k1, the kiosk of its own branch, together with the branch
        // name. The user and engineer accounts see k2, and verifikator sees both.
        var byUser = await Get(c, $"svc/Kiosks/GetKIOSKsByUserId/{admin.user_id}");
        Assert.Equal(only1, Codes(byUser, "kiosksDesc"));
        Assert.Equal("Kantor " + office, (string)byUser[0]["branchNameKers"]);
        Assert.Equal(only2, Codes(await Get(c, $"svc/Kiosks/GetKIOSKsByUserId/{user.user_id}"), "kiosksDesc"));
        Assert.Equal(only2, Codes(await Get(c, $"svc/Kiosks/GetKIOSKsByUserId/{engineer.user_id}"), "kiosksDesc"));
        All(Codes(await Get(c, $"svc/Kiosks/GetKIOSKsByUserId/{verifikator.user_id}"), "kiosksDesc"));

        // sa sees every kiosk, admin sees its branch's k1 and user sees k2.
        All(Codes(await Get(c, $"svc/Kiosks/GetDataKioskByUserId?user_id={sa.user_id}")));
        Assert.Equal(only1, Codes(await Get(c, $"svc/Kiosks/GetDataKioskByUserId?user_id={admin.user_id}")));
        Assert.Equal(only2, Codes(await Get(c, $"svc/Kiosks/GetDataKioskByUserId?user_id={user.user_id}")));

        // With loginType sso, userId is a branch code. Head (type 1) sees all, region (type 2)
        // sees its child office's k1, and other sees its own k2.
        All(Codes(await Post(c, "svc/Kiosks/GetDataKiosk", new { loginType = "sso", userId = head })));
        Assert.Equal(only1, Codes(await Post(c, "svc/Kiosks/GetDataKiosk", new { loginType = "sso", userId = region })));
        Assert.Equal(only2, Codes(await Post(c, "svc/Kiosks/GetDataKiosk", new { loginType = "sso", userId = other })));
        // Without sso, the user row is looked up. An admin added without a branch sees everything.
        // user and regional see k1, engineer sees only its access row's k2, and verifikator sees
        // all.
        var bare = await app.AddUser($"admin-{Guid.NewGuid():N}@kiosk.example", "x", "admin");
        All(Codes(await Post(c, "svc/Kiosks/GetDataKiosk", new { userId = bare.user_id, emailUser = bare.email })));
        Assert.Equal(only1, Codes(await Post(c, "svc/Kiosks/GetDataKiosk", new { userId = user.user_id, emailUser = user.email })));
        Assert.Equal(only1, Codes(await Post(c, "svc/Kiosks/GetDataKiosk", new { userId = regional.user_id, emailUser = regional.email })));
        Assert.Equal(only2, Codes(await Post(c, "svc/Kiosks/GetDataKiosk", new { userId = engineer.user_id, emailUser = engineer.email })));
        All(Codes(await Post(c, "svc/Kiosks/GetDataKiosk", new { userId = verifikator.user_id })));

        // The code SA returns every kiosk. Region with type 2 returns its child office's kiosk,
        // and other with type 3 returns its own.
        All(Codes(await Get(c, "svc/Kiosks/get-kiosk?branch_id=SA")));
        Assert.Equal(only1, Codes(await Get(c, $"svc/Kiosks/get-kiosk?branch_id={region}&branch_type=2")));
        Assert.Equal(only2, Codes(await Get(c, $"svc/Kiosks/get-kiosk?branch_id={other}&branch_type=3")));

        // access_user takes the numeric id, not user_id. Users in office or region see k1, and a
        // user placed in head sees both.
        Assert.Equal(only1, Codes(await Get(c, $"svc/Kiosks/access_user?user_id={user.id}"), "KIOSK_ID"));
        Assert.Equal(only1, Codes(await Get(c, $"svc/Kiosks/access_user?user_id={regional.id}"), "KIOSK_ID"));
        All(Codes(await Get(c, $"svc/Kiosks/access_user?user_id={(await U("user", head)).id}"), "KIOSK_ID"));
    }

    [Fact]
    public async Task Access_and_maintenance_lists_follow_the_role_the_access_rows_or_the_branch()
    {
        var c = await app.ClientAs("engineer");
        string head = Code("H"), region = Code("R"), office = Code("O");
        await Branch(c, head, 1);
        await Branch(c, region, 2);
        await Branch(c, office, 3, region);
        var k1 = await Kiosk(c, office);
        var k2 = await Kiosk(c, Code("X"));
        Task<USER> U(string role) => app.AddUser($"{role}-{Guid.NewGuid():N}@kiosk.example", "x", role, branch_id: office);
        var (admin, user, engineer, sa) = (await U("admin"), await U("user"), await U("engineer"), await U("sa"));
        // The engineer gets an access row for k2 only.
        await Post(c, "svc/Engineers/AddKiosk", new { kd_kiosk = k2, user_id = engineer.user_id });
        string[] only1 = [k1], only2 = [k2];
        void All(JToken list) { var codes = Codes(list); Assert.Contains(k1, codes); Assert.Contains(k2, codes); }

        // An admin sees everything, and the engineer sees only its access rows, each carrying its
        // user_id. Branch codes are accepted in place of a user id: head sees all, while region
        // and office see k1.
        All(await Get(c, $"svc/Kiosks/AccessKiosks?user_id={admin.user_id}"));
        var mine = await Get(c, $"svc/Kiosks/AccessKiosks?user_id={engineer.user_id}");
        Assert.Equal(only2, Codes(mine));
        Assert.Equal(engineer.user_id, (string)mine[0]["user_id"]);
        All(await Get(c, $"svc/Kiosks/AccessKiosks?user_id={head}"));
        Assert.Equal(only1, Codes(await Get(c, $"svc/Kiosks/AccessKiosks?user_id={region}")));
        Assert.Equal(only1, Codes(await Get(c, $"svc/Kiosks/AccessKiosks?user_id={office}")));

        // The maintenance lists answer a logged-in user for their own user id (or a branch id).
        async Task<HttpClient> As(USER u) { var a = app.CreateClient(); a.DefaultRequestHeaders.Authorization = new("Bearer", (string)(await Post(a, "api/Auth/login", new { u.email, password = "x" }))["token"]); return a; }
        var (asAdmin, asUser, asEngineer, asSa) = (await As(admin), await As(user), await As(engineer), await As(sa));
        // Admin sees all, the engineer sees k2 and a plain user gets an empty list. A branch code
        // asked for by the engineer client returns region's k1.
        All(await Get(asAdmin, $"svc/Maintenance/Kiosks/{admin.user_id}"));
        Assert.Equal(only2, Codes(await Get(asEngineer, $"svc/Maintenance/Kiosks/{engineer.user_id}")));
        Assert.Empty(await Get(asUser, $"svc/Maintenance/Kiosks/{user.user_id}"));
        Assert.Equal(only1, Codes(await Get(c, $"svc/Maintenance/Kiosks/{region}")));
        // Asking for another user's id answers 403, and a request with no token answers 401.
        Assert.Equal(HttpStatusCode.Forbidden, (await c.GetAsync($"svc/Maintenance/Kiosks/{admin.user_id}")).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await app.CreateClient().GetAsync($"svc/Maintenance/Kiosks/{region}")).StatusCode);

        // Length 100 fits all the kiosks made by these tests. The text null is taken as no search.
        const string q = "?searchValue=null&sortColumn=kd_kiosk&sortDirection=desc&start=0&length=100";
        All((await Get(asSa, $"svc/Maintenance/Kiosks/GetDataPaging/{sa.user_id}{q}"))["data"]);
        Assert.Equal(only2, Codes((await Get(asEngineer, $"svc/Maintenance/Kiosks/GetDataPaging/{engineer.user_id}{q}"))["data"]));
        // Unlike the plain maintenance list, the paged list gives the plain user its branch's k1.
        Assert.Equal(only1, Codes((await Get(asUser, $"svc/Maintenance/Kiosks/GetDataPaging/{user.user_id}{q}"))["data"]));
        Assert.Equal(HttpStatusCode.Forbidden, (await asEngineer.GetAsync($"svc/Maintenance/Kiosks/GetDataPaging/{sa.user_id}{q}")).StatusCode);
        // A kiosk stored with its code only is passed over by the search, not a failure.
        var bare = Code("K");
        // Only the code is sent, and the engineer is then given access to this bare kiosk as well.
        await Post(c, "svc/Kiosks", new { kd_kiosk = bare });
        await Post(c, "svc/Engineers/AddKiosk", new { kd_kiosk = bare, user_id = engineer.user_id });
        // The lower-cased k2 filters the list down to k2 alone, and the bare kiosk's empty fields
        // do not break the search.
        var paged = await Get(asEngineer, $"svc/Maintenance/Kiosks/GetDataPaging/{engineer.user_id}?searchValue={k2.ToLower()}&sortColumn=kd_kiosk&sortDirection=asc&length=5");
        Assert.Equal(only2, Codes(paged["data"]));
        Assert.Equal(1, (int)paged["recordsFiltered"]);
    }

    [Fact]
    public async Task Access_rows_are_kept_by_user_id_through_both_controllers()
    {
        var c = await app.ClientAs("admin");
        var kd = await Kiosk(c);
        var engineer = await app.AddUser($"eng-{kd}@kiosk.example", "x", "engineer");

        // PostData returns the stored row with its new id.
        var row = await Read(await c.PostAsync("svc/AccessGroupKiosk/PostData", Json(new { kd_kiosk = kd, user_id = engineer.user_id })));
        var id = (int)row["id"];
        // Numbered by the database, so the next ordinary insert does not clash.
        var next = await Kiosk(c, users: ["U-NEXT"]);
        Assert.Equal(id + 1, await app.Db(db => db.ACCESS_GROUP_KIOSKs.Where(a => a.kd_kiosk == next).Select(a => a.id).SingleAsync()));
        Assert.Equal(kd, (string)(await Get(c, $"svc/AccessGroupKiosk/GetDataById/{id}"))["kd_kiosk"]);
        Assert.Equal(HttpStatusCode.NotFound, (await c.GetAsync("svc/AccessGroupKiosk/GetDataById/0")).StatusCode);
        Assert.Equal(id, (int)(await Get(c, $"svc/AccessGroupKiosk/GetDataByUserId/{engineer.user_id}")).Single()["id"]);
        Assert.Contains(id, (await Get(c, "svc/AccessGroupKiosk")).Select(r => (int)r["id"]));
        // Details resolves the access row's user_id to the engineer's email under pic.
        Assert.Equal(engineer.email, (string)(await Get(c, $"svc/Kiosks/Details/{kd}"))["pic"].Single()["email"]);
        // UpdateData finds the row by the id in the body and may change its user_id. Id 0 answers
        // 404.
        var update = await c.PutAsync("svc/AccessGroupKiosk/UpdateData", Json(new { id, kd_kiosk = kd, user_id = "U-OTHER" }));
        Assert.Equal("U-OTHER", (string)(await Read(update))["user_id"]);
        Assert.Equal(HttpStatusCode.NotFound, (await c.PutAsync("svc/AccessGroupKiosk/UpdateData", Json(new { id = 0 }))).StatusCode);
        Assert.Equal("U-OTHER", (string)(await Get(c, $"svc/AccessGroupKiosk/GetDataByKdKiosk/{kd}")).Single()["user_id"]);
        // Delete answers 200, and a repeated delete answers 404.
        Assert.Equal(HttpStatusCode.OK, (await c.DeleteAsync($"svc/AccessGroupKiosk/DeleteData/{id}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await c.DeleteAsync($"svc/AccessGroupKiosk/DeleteData/{id}")).StatusCode);

        // The Engineers routes answer a client that has no login.
        var anon = app.CreateClient();
        var add = new { kd_kiosk = kd, user_id = engineer.user_id, created_by = "lead" };
        Assert.Equal((201, "Create access success"), await Msg(anon, "svc/Engineers/AddKiosk", add));
        // Puts the HTTP status and the body's code, status and message into one string, so a
        // single Equal checks all four. The JSON false prints as False.
        async Task<string> Refused(string url, object body) { var r = await anon.PostAsync(url, Json(body)); var b = await Read(r); return $"{(int)r.StatusCode} {b["code"]} {b["status"]} {b["message"]}"; }
        Assert.Equal("404 404 False Kiosk already exist", await Refused("svc/Engineers/AddKiosk", add));
        var access = (await Get(anon, $"svc/Engineers/ByUserId/{engineer.user_id}")).Single();
        // The access list joins the kiosk's location, which the Kiosk helper set to "Lobby
        // <code>", and keeps created_by.
        Assert.Equal((kd, "Lobby " + kd, "lead"), ((string)access["kd_kiosk"], (string)access["location"], (string)access["created_by"]));
        Assert.Contains(engineer.email, Codes(await Get(anon, "svc/Engineers"), "email"));
        var grid = await Get(anon, $"svc/Engineers/GetDataPaging?searchValue={engineer.username}&sortColumn=email&sortDirection=asc&length=10");
        Assert.Equal((1, "Aktif"), ((int)grid["recordsFiltered"], (string)grid["data"][0]["status_text"]));
        // Both emails contain this test's code, so the search on it matches all three engineers.
        // Their created_at is set directly so that jan is earliest, feb comes next and the
        // engineer made just now comes last.
        var (jan, feb) = (await app.AddUser($"jan-{kd}@kiosk.example", "x", "engineer"), await app.AddUser($"feb-{kd}@kiosk.example", "x", "engineer"));
        await app.Db(db => db.USERs.Where(u => u.id == jan.id || u.id == feb.id).ExecuteUpdateAsync(s => s.SetProperty(u => u.created_at, u => u.id == jan.id ? new DateTime(2025, 1, 2) : new DateTime(2025, 2, 1))));
        var byDate = await Get(anon, $"svc/Engineers/GetDataPaging?searchValue={kd.ToLower()}&sortColumn=created_at_formatted&sortDirection=asc&length=10");
        Assert.Equal(new[] { jan.email, feb.email, engineer.email }, byDate["data"].Select(u => (string)u["email"]));
        // DeleteKiosk identifies the access row by its id together with user_id. A repeated call
        // answers 404 with "Kiosk not found".
        var remove = new { id = (int)access["id"], user_id = engineer.user_id };
        Assert.Equal((200, "Delete kiosk success"), await Msg(anon, "svc/Engineers/DeleteKiosk", remove));
        Assert.Equal("404 404 False Kiosk not found", await Refused("svc/Engineers/DeleteKiosk", remove));
    }

    [Fact]
    public async Task Edit_takes_the_kiosk_of_the_route_id_and_a_refill_by_form_codes_makes_the_whole_range()
    {
        var c = await app.ClientAs("admin");
        var (kd, other) = (await Kiosk(c), await Kiosk(c));
        var id = (int)(await Get(c, "svc/Kiosks")).Single(k => (string)k["kd_kiosk"] == kd)["id"];
        var renamed = Code("N");
        // Edit takes the row from the route id and can change kd_kiosk itself, and the other kiosk
        // keeps the location the helper gave it.
        Assert.Equal(HttpStatusCode.NoContent, (await c.PostAsync($"svc/Kiosks/Edit/{id}", Json(new { id, kd_kiosk = renamed, location = "Hall" }))).StatusCode);
        var edited = await Get(c, $"svc/Kiosks/{id}");
        Assert.Equal((renamed, "Hall"), ((string)edited["kd_kiosk"], (string)edited["location"]));
        Assert.Equal("Lobby " + other, (string)(await Get(c, "svc/Kiosks")).Single(k => (string)k["kd_kiosk"] == other)["location"]);

        await Post(c, "svc/Kiosks/Printer", new { kd_kiosk = other, printer_name = "P1" });
        // RefillPaper also accepts whole start and end form codes, so G0001 to G0003 expands to
        // three forms and the printer's papers_qty becomes 3.
        var paper = new { kd_kiosk = other, gramation = 80, amount_added = 3, start_kd_blangko = "G0001", end_kd_blangko = "G0003" };
        Assert.Equal("Refill Paper success", (string)(await Post(c, "svc/Kiosks/RefillPaper", paper))["message"]);
        Assert.Equal(new[] { "G0001", "G0002", "G0003" }, await app.Db(db => db.BLANGKOs.Where(b => b.kd_kiosk == other).OrderBy(b => b.id).Select(b => b.kd_blangko).ToListAsync()));
        Assert.Equal(3, await app.Db(db => db.PRINTERs.Where(p => p.kd_kiosk == other).Select(p => p.papers_qty).SingleAsync()));
    }

    [Fact]
    public async Task An_unknown_kiosk_code_or_user_answers_not_found()
    {
        var c = await app.ClientAs("admin");
        // For these routes an unknown code gives an HTTP 404, not just a code field in the body.
        foreach (var path in new[] { "Details", "GetDetailsKiosks", "GetDetailsMaintenance", "GetDetailsKioskDashboard" })
            Assert.Equal(HttpStatusCode.NotFound, (await c.GetAsync($"svc/Kiosks/{path}/NOPE")).StatusCode);
        // access_user takes a numeric id, so 0 stands for a user that does not exist.
        foreach (var url in new[] { "GetKIOSKsByUserId/NOPE", "GetDataKioskByUserId?user_id=NOPE", "access_user?user_id=0" })
            Assert.Equal(HttpStatusCode.NotFound, (await c.GetAsync("svc/Kiosks/" + url)).StatusCode);
    }

    /// <summary>
    /// Returns the body's code and message without checking the HTTP status, so a refusal reported
    /// inside a 200 response still comes through.
    /// </summary>
    internal static async Task<(int, string)> Msg(HttpClient c, string url, object body)
    {
        var r = await Post(c, url, body);
        return ((int)r["code"], (string)r["message"]);
    }
}
