/*
 * Drives the downtime ticket endpoints over HTTP: tickets are opened with New and optionally
 * closed, then read through the list, detail, activity-log and DataTables grid routes as admin and
 * engineer. Ticket is the shared opener, and each test makes its own kiosks and a unique search
 * tag so rows of other tests don't reach its assertions. Some tests write DOWNTIME rows straight
 * to the database to hold values the API would not create, then delete them. One test also listens
 * on the hub for RefreshDashboard and reads the mail directory to check the notification sent for
 * a ticket.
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
public class DowntimesTests(AppFixture app)
{
    /// <summary>Opens a ticket through New, and closes it through Close when asked.</summary>
    static async Task<string> Ticket(HttpClient client, string kd, string reason, bool close = false, string by = "US01")
    {
        // The client id is always "C" plus the kiosk code; New must answer code 201, and its
        // downtime_id is the handle for every later call.
        var body = await Read(await client.PostAsync("svc/Downtimes/New", Json(new { client_id = "C" + kd, kd_kiosk = kd, downtime_reason = reason, system_impacted = "Yes", created_by = by })));
        Assert.Equal(201, (int)body["code"]);
        var id = (string)body["downtime_id"];
        // Close takes the same creator as its engineer and must also answer 201, so a failed close
        // stops the test here.
        if (close) Assert.Equal(201, (int)(await Read(await client.PostAsync("svc/Downtimes/Close", Json(new { downtime_id = id, client_id = "C" + kd, kd_kiosk = kd, enginer = by, remark = "done" }))))["code"]);
        return id;
    }

    /// <summary>
    /// Keeps row order, so comparisons check sorting as well as membership.
    /// </summary>
    static string[] Ids(JToken rows) => rows.Select(r => (string)r["downtime_id"]).ToArray();

    [Fact]
    public async Task The_DataTables_grids_search_past_tickets_without_a_reason_or_a_creation_time_and_sort_them_by_date()
    {
        var admin = await app.ClientAs("admin");
        var kd = await Kiosk(admin);
        // A unique lowercase code becomes the search text and the reason of the found rows only.
        var tag = Code("N").ToLower();
        // Two tickets with a null reason, one left open and one closed, which the grids must pass
        // over without failing.
        await Ticket(admin, kd, null);
        await Ticket(admin, kd, null, close: true);
        // Tickets without a creation time, as a dump may hold them, and per status two found ones whose dates sort otherwise as text.
        var found = new Dictionary<string, string[]> { ["Start"] = [Code("D"), Code("D")], ["Closed"] = [Code("D"), Code("D")] };
        await app.Db(db =>
        {
            foreach (var (status, ids) in found)
            {
                // The dumped rows carry no created_at and a reason without the tag, so the search
                // skips them; they only prove such rows don't break the grid.
                db.DOWNTIMEs.Add(new DOWNTIME { downtime_id = Code("D"), kd_kiosk = kd, downtime_reason = "dumped", system_impacted = "No", status = status });
                // ids[0] has the earlier date but the larger day of month, so ordering by the
                // formatted text instead of the date would swap the pair.
                db.DOWNTIMEs.Add(new DOWNTIME { downtime_id = ids[0], kd_kiosk = kd, downtime_reason = tag, system_impacted = "No", status = status, created_at = new DateTime(2025, 12, 10) });
                db.DOWNTIMEs.Add(new DOWNTIME { downtime_id = ids[1], kd_kiosk = kd, downtime_reason = tag, system_impacted = "No", status = status, created_at = new DateTime(2026, 1, 5) });
            }
            return db.SaveChangesAsync();
        });
        // Sorting by created_at_formatted ascending must give ids[0] before ids[1].
        var paging = new { searchValue = tag, sortColumn = "created_at_formatted", sortDirection = "asc", start = 0, length = 10, draw = 1 };
        // downtime_list/list gives the found Start rows and GetData the Closed ones, each narrowed
        // by the tag.
        Assert.Equal(found["Start"], Ids((await Read(await admin.PostAsync("svc/Downtimes/downtime_list/list", Json(new { kd_kiosk = kd, paging }))))["data"]));
        Assert.Equal(found["Closed"], Ids((await Read(await admin.PostAsync("svc/Downtimes/GetData", Json(new { kd_kiosk = kd, paging }))))["data"]));
        // Removes every system_impacted "No" row of the kiosk, the seeded ones among them, while
        // the New tickets, created with "Yes", stay.
        await app.Db(db => db.DOWNTIMEs.Where(d => d.kd_kiosk == kd && d.system_impacted == "No").ExecuteDeleteAsync());
    }

    [Fact]
    public async Task A_ticket_opens_goes_to_maintenance_logs_activity_and_closes_telling_the_hub()
    {
        // As shipped (MailSettings:send_email "True"), New mails the ticket to the kiosk's PICs through the SMTP stand-in.
        var client = await app.ClientAs("engineer");
        var pic = await app.ClientAs("user");
        // Both users become PICs of the kiosk; their email addresses are the recipients expected
        // in the mail.
        var kd = await Kiosk(client, location: "Bandung", users: [UserId(client), UserId(pic)]);
        // The mail files present before the ticket, so Mails can pick out only the ones written
        // after it.
        var maildir = Directory.GetFiles(Maildir).ToHashSet();
        var messages = new ConcurrentQueue<string>();
        await using var hub = app.HubClient();
        // Only messages for this kiosk are queued, since other tests broadcast RefreshDashboard on
        // the same hub.
        hub.On<string, string>("RefreshDashboard", (k, text) => { if (k == kd) messages.Enqueue(text); });
        await hub.StartAsync();

        var id = await Ticket(client, kd, "Printer macet");
        // The generated ticket id is expected to hold 1 to 10 characters.
        Assert.InRange(id.Length, 1, 10);
        var step = new { downtime_id = id, client_id = "C" + kd, kd_kiosk = kd, enginer = "EN01", remark = "on the way" };
        // The same body drives all three steps in order, and each must answer 201 with the same
        // message.
        foreach (var action in new[] { "StartMaintenance", "Activity", "Close" })
        {
            var body = await Read(await client.PostAsync("svc/Downtimes/" + action, Json(step)));
            Assert.Equal(201, (int)body["code"]);
            Assert.Equal("Update Downtime success", (string)body["message"]);
        }

        var row = await app.Db(db => Task.FromResult(db.DOWNTIMEs.Single(d => d.downtime_id == id)));
        Assert.Equal(("Closed", "EN01", "Printer macet"), (row.status, row.closed_by, row.downtime_reason));
        Assert.NotNull(row.action_time);
        Assert.NotNull(row.end_time);
        var log = await app.Db(db => Task.FromResult(db.DT_DOWNTIMEs.Where(d => d.downtime_id == id).OrderBy(d => d.id).Select(d => d.status + ":" + d.pic).ToList()));
        // New logs Start under the created_by value; StartMaintenance and Activity each add a
        // Maintenance entry under the engineer, and Close logs Closed.
        Assert.Equal(new[] { "Start:US01", "Maintenance:EN01", "Maintenance:EN01", "Closed:EN01" }, log);

        // Polls for up to about five seconds (50 waits of 100 ms) until three broadcasts arrive;
        // Activity sends none, so the three come from New, StartMaintenance and Close in that
        // order.
        for (var i = 0; i < 50 && messages.Count < 3; i++) await Task.Delay(100);
        Assert.Equal(new[] { "Create Downtime success", "Start Maintenance", "Close Downtime" }, messages.ToArray());

        // Exactly one new mail must carry the ticket id in its subject.
        var mail = Mails(maildir).Single(m => m.Contains("Subject: Maintenance Kiosk VELDAVIA #" + id));
        var pics = new[] { UserId(client), UserId(pic) };
        // X-RcptTo lists the envelope recipients; each PIC's email must appear in it.
        var recipients = mail.Split('\n').First(l => l.StartsWith("X-RcptTo:"));
        foreach (var email in await app.Db(db => db.USERs.Where(u => pics.Contains(u.user_id)).Select(u => u.email).ToListAsync()))
            Assert.Contains(email, recipients);
        Assert.Contains($"<strong>Kiosk:</strong> {kd} <br><strong>Deskripsi Masalah:</strong>Printer macet", mail);

        // A closed ticket, an unknown ticket and an unknown kiosk get their 404 answers.
        Assert.Equal("Downtime notfound", (string)(await Read(await client.PostAsync("svc/Downtimes/StartMaintenance", Json(step))))["message"]);
        // The with expression copies the anonymous step body with only the id changed.
        Assert.Equal(404, (int)(await Read(await client.PostAsync("svc/Downtimes/Close", Json(step with { downtime_id = "NOPE" }))))["code"]);
        var unknown = await Read(await client.PostAsync("svc/Downtimes/New", Json(new { client_id = "C1", kd_kiosk = "NOKIOSK", downtime_reason = "x", created_by = "US01" })));
        // An unknown kiosk gets 404 with an empty downtime_id, not a null one.
        Assert.Equal((404, "Kiosk notfound", ""), ((int)unknown["code"], (string)unknown["message"], (string)unknown["downtime_id"]));
        // A client without an authorization header gets 401.
        Assert.Equal(HttpStatusCode.Unauthorized, (await app.CreateClient().PostAsync("svc/Downtimes/New", Json(new { kd_kiosk = kd }))).StatusCode);
    }

    [Fact]
    public async Task Ticket_lists_split_open_and_closed_by_kiosk_and_by_the_users_access_group()
    {
        var admin = await app.ClientAs("admin");
        var engineer = await app.ClientAs("engineer");
        // Only the engineer is tied to kd, so routes scoped by the engineer's id see kd's tickets
        // but never the other kiosk's.
        var kd = await Kiosk(admin, location: "Depok", users: [UserId(engineer)]);
        var other = await Kiosk(admin);
        var open = await Ticket(admin, kd, "open one");
        var closed = await Ticket(admin, kd, "closed one", close: true);
        var elsewhere = await Ticket(admin, other, "other kiosk");

        // route → (has the open ticket, has the closed one, has the other kiosk's open ticket)
        var expected = new Dictionary<string, (bool, bool, bool)>
        {
            ["svc/Downtimes"] = (true, true, true),
            ["svc/Downtimes/Open"] = (true, false, true),
            [$"svc/Downtimes/GetStatusOpen/{UserId(engineer)}"] = (true, false, false),
            [$"svc/Downtimes/GetStatusClose/{UserId(engineer)}"] = (false, true, false),
            [$"svc/Downtimes/KioskOpen/{kd}"] = (true, false, false),
            [$"svc/Downtimes/KioskClosed/{kd}"] = (false, true, false),
            [$"svc/Downtimes/getDowntimesOpen/{kd}"] = (true, false, false),
            [$"svc/Downtimes/getDowntimesClosed/{kd}"] = (false, true, false),
            [$"svc/Downtimes/getOpenDowntimes/{UserId(engineer)}"] = (true, false, false),
            [$"svc/Downtimes/getClosedDowntimes/{UserId(engineer)}"] = (false, true, false),
            [$"svc/Downtimes/getOpenDowntimes/{UserId(admin)}"] = (true, false, true),
            [$"svc/Downtimes/getClosedDowntimes/{UserId(admin)}"] = (false, true, false),
        };
        // Every route is read as admin; the user id in the path, not the caller, sets the scope.
        foreach (var (route, want) in expected)
        {
            var ids = Ids(await Read(await admin.GetAsync(route)));
            // The route is the failure message, so a mismatch names the route that broke.
            Assert.True(want == (ids.Contains(open), ids.Contains(closed), ids.Contains(elsewhere)), route);
        }
        // POST to the bare route lists only active tickets, unlike the GET above, which lists all
        // of them.
        var aktif = Ids(await Read(await admin.PostAsync("svc/Downtimes", Json(new { }))));
        Assert.Contains(open, aktif);
        Assert.DoesNotContain(closed, aktif);

        // The single-ticket GET is addressed by the numeric key id, not by downtime_id.
        var key = await app.Db(db => Task.FromResult(db.DOWNTIMEs.Single(d => d.downtime_id == closed).id));
        Assert.Equal(closed, (string)(await Read(await admin.GetAsync($"svc/Downtimes/{key}")))["downtime_id"]);
        // A key with no row answers 404.
        Assert.Equal(HttpStatusCode.NotFound, (await admin.GetAsync("svc/Downtimes/999999")).StatusCode);
    }

    [Fact]
    public async Task Ticket_detail_and_its_activity_log_page_search_and_sort()
    {
        var admin = await app.ClientAs("admin");
        var engineer = await app.ClientAs("engineer");
        var kd = await Kiosk(admin, location: "Bogor");
        // The ticket is created under the admin's own user id, so its Start entry belongs to a
        // real user.
        var id = await Ticket(admin, kd, "Layar mati", by: UserId(admin));
        foreach (var remark in new[] { "ganti kabel", "cek daya" })
            await admin.PostAsync("svc/Downtimes/Activity", Json(new { downtime_id = id, client_id = "C" + kd, kd_kiosk = kd, enginer = UserId(engineer), remark }));
        // An entry under an engineer id that matches no user: the details list and Data keep it,
        // while DetailsActivityDataPaging leaves it out of its counts.
        await admin.PostAsync("svc/Downtimes/Activity", Json(new { downtime_id = id, client_id = "C" + kd, kd_kiosk = kd, enginer = "NOT-A-USER", remark = "dropped by the join" }));

        var details = await Read(await admin.GetAsync($"svc/Downtimes/Details/{id}"));
        Assert.Equal((id, kd, "Bogor"), ((string)details["downtime"]["downtime_id"], (string)details["kiosk"]["kd_kiosk"], (string)details["kiosk"]["location"]));
        // Activities come in logging order, with the ticket's reason as the remark of the opening
        // entry.
        Assert.Equal(new[] { "Layar mati", "ganti kabel", "cek daya", "dropped by the join" }, details["activities"].Select(a => (string)a["remark"]));
        Assert.Equal(HttpStatusCode.NotFound, (await admin.GetAsync("svc/Downtimes/Details/NOPE")).StatusCode);

        // The search is matched without regard to case: of the 3 entries with a known user, the 2
        // Maintenance ones pass, and remark ascending puts "cek daya" before "ganti kabel", so
        // length 1 keeps it alone.
        var paged = await Read(await admin.GetAsync($"svc/Downtimes/DetailsActivityDataPaging/{id}?searchValue=MAINT&sortColumn=remark&sortDirection=asc&start=0&length=1&draw=3"));
        Assert.Equal((3, 3, 2), ((int)paged["draw"], (int)paged["recordsTotal"], (int)paged["recordsFiltered"]));
        Assert.Equal("cek daya", (string)paged["data"].Single()["remark"]);

        // Data counts all three Maintenance entries; descending by remark they run "ganti kabel",
        // "dropped by the join", "cek daya", and start 1 skips the first.
        var data = await Read(await admin.PostAsync($"svc/Downtimes/Data?downtime_id={id}", Json(new { searchValue = "maintenance", sortColumn = "remark", sortDirection = "desc", start = 1, length = 5, draw = 7 })));
        Assert.Equal((7, 3), ((int)data["draw"], (int)data["recordsFiltered"]));
        Assert.Equal(new[] { "dropped by the join", "cek daya" }, data["data"].Select(a => (string)a["remark"]));
    }

    [Fact]
    public async Task Ticket_grids_search_filter_sort_page_and_keep_the_engineer_to_his_kiosks()
    {
        var admin = await app.ClientAs("admin");
        var engineer = await app.ClientAs("engineer");
        var kd = await Kiosk(admin, location: "Cimahi", users: [UserId(engineer)]);
        var other = await Kiosk(admin, location: "Garut");
        // The tag starts every reason of this test's tickets, so the search sees only them.
        var tag = Code("G").ToLower();
        var t1 = await Ticket(admin, kd, tag + " alpha");
        var t2 = await Ticket(admin, kd, tag + " beta", close: true);
        var t3 = await Ticket(admin, other, tag + " gamma");
        await Ticket(admin, other, "zeta", close: true);

        async Task<JToken> Grid(string route, object body) => await Read(await admin.PostAsync("svc/Downtimes/" + route, Json(body)));
        // Three open and closed tickets hold the tag; by reason descending they run t3, t2, t1, so
        // page 0 of size 2 holds t3 and t2 while filterMacthCount counts all 3.
        var page = await Grid("GetDataPaging", new { search = tag, sorts = "downtime_reason:desc", page = 0, pageSize = 2 });
        Assert.Equal(new[] { t3, t2 }, Ids(page["data"]));
        Assert.Equal((true, 3), ((bool)page["success"], (int)page["filterMacthCount"]));
        // The outer user_id is a dummy value; the engineer's id in filterSortDict with status Open
        // leaves t1, the only open tagged ticket on the engineer's kiosk.
        var scoped = await Grid("GetDataPaging", new { search = tag, user_id = "x", filterSortDict = new { user_id = UserId(engineer), status = "Open" }, page = 0, pageSize = 10 });
        Assert.Equal(new[] { t1 }, Ids(scoped["data"]));
        // The "custom" period takes start_date and end_date; from today until the next midnight
        // holds all three tickets made during this test.
        var inPeriod = new { created_at = "custom", start_date = DateTime.Today.ToString("yyyy-MM-dd"), end_date = DateTime.Today.AddDays(1).ToString("yyyy-MM-dd 00:00:00") };
        Assert.Equal(3, (int)(await Grid("GetDataPaging", new { search = tag, filterSortDict = inPeriod, page = 0, pageSize = 10 }))["filterMacthCount"]);
        // All tagged tickets were opened with system_impacted "Yes", so the "No" filter empties
        // the result.
        Assert.Empty(Ids((await Grid("GetDataPaging", new { search = tag, filterSortDict = new { system_impacted = "No", created_at = "7" }, page = 0, pageSize = 10 }))["data"]));
        // t2 is the only closed ticket among the tagged ones.
        Assert.Equal(new[] { t2 }, Ids((await Grid("GetDataPagingStatusClosed", new { search = tag, page = 0, pageSize = 10 }))["data"]));

        // The DataTables grids search in memory: keep them to this test's kiosks (rows of other tests may hold nulls).
        var t5 = await Ticket(admin, kd, tag + " delta");
        var t6 = await Ticket(admin, kd, "zeta", close: true);
        var paging = new { searchValue = tag, sortColumn = "downtime_reason", sortDirection = "desc", start = 0, length = 10, draw = 2 };
        // A range of today alone still keeps both open tickets of kd, so the end bound covers the
        // whole day.
        var open = await Grid("downtime_list/list", new { user_id = UserId(admin), kd_kiosk = kd, start_date = DateTime.Today, end_date = DateTime.Today, paging });
        // Descending by reason: the tag followed by "delta" sorts after the tag followed by
        // "alpha".
        Assert.Equal(new[] { t5, t1 }, Ids(open["data"]));
        // draw echoes 2 and recordsFiltered counts only the rows the search keeps.
        Assert.Equal((2, 2), ((int)open["draw"], (int)open["recordsFiltered"]));
        Assert.Equal("Cimahi", (string)open["data"][0]["location"]);
        Assert.Equal(new[] { t3 }, Ids((await Grid("downtime_list/list", new { user_id = UserId(admin), kd_kiosk = other, paging }))["data"]));
        // The engineer sends no kiosk or user id, yet sees only the open tickets of kd, his only
        // kiosk; an empty search keeps both.
        Assert.Equal(new[] { t5, t1 }, Ids((await Read(await engineer.PostAsync("svc/Downtimes/downtime_list/list", Json(new { paging = paging with { searchValue = "" } }))))["data"]));
        // A past range drops the tickets made today.
        Assert.Empty(Ids((await Grid("downtime_list/list", new { user_id = UserId(admin), kd_kiosk = kd, start_date = "2020-01-01", end_date = "2020-01-02", paging }))["data"]));

        var closed = await Grid("GetData", new { user_id = UserId(admin), kd_kiosk = kd, paging });
        Assert.Equal(new[] { t2 }, Ids(closed["data"]));
        Assert.Equal(1, (int)closed["count"]);
        // totalCount is not narrowed by the search, while count matches the single row in data.
        Assert.True((int)closed["totalCount"] >= 3);
        // The engineer's closed grid with no search holds t6 before t2, as "zeta" sorts after the
        // tag's text in descending order.
        Assert.Equal(new[] { t6, t2 }, Ids((await Read(await engineer.PostAsync("svc/Downtimes/GetData", Json(new { paging = paging with { searchValue = "" } }))))["data"]));
        // A body without paging is refused with BadRequest.
        Assert.Equal(HttpStatusCode.BadRequest, (await admin.PostAsync("svc/Downtimes/GetData", Json(new { user_id = UserId(admin) }))).StatusCode);
    }

    [Fact]
    public async Task Ticket_mail_failure_is_told_bcc_is_mailed_totals_count_every_row_and_the_closed_grid_keeps_to_its_period()
    {
        // A kiosk without PICs leaves the ticket mail without a recipient: the ticket is made, its answer says the mail was not sent.
        var admin = await app.ClientAs("admin");
        var kd = await Kiosk(admin);
        var tag = Code("M").ToLower();
        // The ticket is still created: code 201 and status true, with the mail failure appended to
        // the message.
        var body = await Read(await admin.PostAsync("svc/Downtimes/New", Json(new { client_id = "C" + kd, kd_kiosk = kd, downtime_reason = tag, system_impacted = "No", created_by = "US01" })));
        Assert.Equal((201, true), ((int)body["code"], (bool)body["status"]));
        Assert.StartsWith("Create Downtime success, mail not sent: ", (string)body["message"]);
        var id = (string)body["downtime_id"];
        Assert.Equal(tag, (string)(await Read(await admin.GetAsync($"svc/Downtimes/Details/{id}")))["downtime"]["downtime_reason"]);

        // Data's recordsTotal counts every row of the ticket, recordsFiltered those the search keeps.
        await admin.PostAsync("svc/Downtimes/Activity", Json(new { downtime_id = id, client_id = "C" + kd, kd_kiosk = kd, enginer = "EN01", remark = "ganti kertas" }));
        // recordsTotal 2 is the Start entry plus the Activity one; the "maintenance" search keeps
        // only the latter.
        var data = await Read(await admin.PostAsync($"svc/Downtimes/Data?downtime_id={id}", Json(new { searchValue = "maintenance", start = 0, length = 10, draw = 1 })));
        Assert.Equal((2, 1), ((int)data["recordsTotal"], (int)data["recordsFiltered"]));

        // The closed grid's custom period keeps out today's closed ticket.
        await Ticket(admin, kd, tag + " closed", close: true);
        // A custom period in the past must exclude the ticket closed just now.
        var past = new { created_at = "custom", start_date = "2020-01-01", end_date = "2020-01-02" };
        Assert.Empty(Ids((await Read(await admin.PostAsync("svc/Downtimes/GetDataPagingStatusClosed", Json(new { search = tag, filterSortDict = past, page = 0, pageSize = 10 }))))["data"]));

        // With MailSettings:bcc set, the ticket mail goes to that address too (here the only one).
        var maildir = Directory.GetFiles(Maildir).ToHashSet();
        // A second host is built with the bcc setting added to the same configuration and is
        // disposed when the test ends.
        await using var bccApp = app.WithWebHostBuilder(b => b.UseSetting("MailSettings:bcc", "audit@kiosk.example"));
        var bcc = bccApp.CreateClient();
        // The new host's client reuses the admin's Authorization header instead of signing in
        // again.
        bcc.DefaultRequestHeaders.Authorization = admin.DefaultRequestHeaders.Authorization;
        var copied = await Read(await bcc.PostAsync("svc/Downtimes/New", Json(new { client_id = "C" + kd, kd_kiosk = kd, downtime_reason = "Toner habis", created_by = "US01" })));
        // No "mail not sent" suffix this time: with the bcc address as a recipient, the mail goes
        // out even for a kiosk without PICs.
        Assert.Equal("Create Downtime success", (string)copied["message"]);
        Assert.Contains("X-RcptTo: audit@kiosk.example", Mails(maildir).Single(m => m.Contains("Subject: Maintenance Kiosk VELDAVIA #" + (string)copied["downtime_id"])));
    }
}
