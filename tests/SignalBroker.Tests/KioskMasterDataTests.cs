/*
 * Drives the client, branch, printer, toner, paper, master-field, error-code and access-log HTTP
 * endpoints end to end against the shared app fixture, checking status codes, JSON bodies and
 * sometimes the stored rows. Each test makes its own codes and then calls create, read, list,
 * paged grid, edit and delete in order, so later assertions depend on rows that earlier calls
 * wrote. Get, Post, Msg, Branch and Kiosk are imported statically from KiosksTests and AppFixture.
 * Rows that no endpoint writes are seeded, or read back, through app.Db.
 */
using System.Net;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json.Linq;
using SignalBroker.Models;
using Xunit;
using static SignalBroker.Tests.AppFixture;
using static SignalBroker.Tests.KiosksTests;

namespace SignalBroker.Tests;

/// <summary>
/// Joining the "app" xUnit collection gives this class the same AppFixture instance as KiosksTests
/// and keeps its tests from running in parallel with the other classes in that collection.
/// </summary>
[Collection("app")]
public class KioskMasterDataTests(AppFixture app)
{
    /// <summary>
    /// Single throws when no element matches or when several do, which fails the test, so the value
    /// searched for must be unique within the returned list.
    /// </summary>
    static JToken Find(JToken list, string field, string value) => list.Single(x => (string)x[field] == value);

    [Fact]
    public async Task Clients_are_created_listed_by_branch_and_edited_with_their_form_choices()
    {
        var c = await app.ClientAs("admin");
        var branch = Code("B");
        // The client below is attached to this branch, so the per-branch list routes and the
        // branch lookup in Properties have a row to find.
        await Branch(c, branch, 3);
        // The field text contains the branch code, so it is unique. Properties must list it under
        // client_mode_list and not under client_type_list, which shows that the option lists are
        // split by field_key.
        await c.PostAsync("svc/Msfields", Json(new { field_key = "client_mode", field_text = "Mode " + branch, status = 1 }));
        var created = await c.PostAsync("svc/Clients", Json(new { branch_id = branch, client_name = "Lobby", status = 1 }));
        Assert.Equal(HttpStatusCode.Created, created.StatusCode);
        var client = await Read(created);
        var (id, clientId) = ((int)client["id"], (string)client["client_id"]);
        // The server makes client_id as 32 upper-case hex characters, and a new client starts as
        // Disconnected.
        Assert.Matches("^[0-9A-F]{32}$", clientId);
        Assert.Equal("Disconnected", (string)client["connection_status"]);
        Assert.Contains(id, (await Get(c, "svc/Clients")).Select(x => (int)x["id"]));
        Assert.Equal(id, (int)(await Get(c, $"svc/Clients/kantorid/{branch}")).Single()["id"]);
        // The same code is sent lower-cased here, so the BranchId lookup must ignore case. Single
        // also shows that the new branch holds exactly this one client.
        Assert.Equal(id, (int)(await Get(c, $"svc/Clients/BranchId/{branch.ToLower()}")).Single()["id"]);

        // An unknown id answers 404, but id 0 is accepted. The loop checks that a real client
        // returns its owning branch while id 0 returns none, and that both carry the same option
        // lists.
        Assert.Equal(HttpStatusCode.NotFound, (await c.GetAsync($"svc/Clients/Properties/{int.MaxValue}")).StatusCode);
        foreach (var (props, owner) in new[] { (await Get(c, $"svc/Clients/Properties/{id}"), branch), (await Get(c, "svc/Clients/Properties/0"), null) })
        {
            // The as-cast gives null when branch is absent or JSON null, which is how the expected
            // null owner for id 0 passes.
            Assert.Equal(owner, (string)(props["branch"] as JObject)?["branch_id"]);
            Assert.Contains(branch, props["branch_list"].Select(b => (string)b["branch_id"]));
            Assert.Contains("Mode " + branch, props["client_mode_list"].Select(m => (string)m["field_text"]));
            Assert.DoesNotContain("Mode " + branch, props["client_type_list"].Select(m => (string)m["field_text"]));
        }

        // A body id that differs from the route id is refused with 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await c.PostAsync($"svc/Clients/Edit/{id}", Json(new { id = id + 1, client_id = clientId }))).StatusCode);
        // The follow-up read shows that branch_id keeps its stored value even though this body
        // leaves it out.
        Assert.Equal(HttpStatusCode.NoContent, (await c.PostAsync($"svc/Clients/Edit/{id}", Json(new { id, client_id = clientId, client_name = "Hall", status = 0 }))).StatusCode);
        var edited = await Get(c, $"svc/Clients/{id}");
        Assert.Equal(("Hall", 0, branch), ((string)edited["client_name"], (int)edited["status"], (string)edited["branch_id"]));
        Assert.Equal(HttpStatusCode.NotFound, (await c.GetAsync("svc/Clients/0")).StatusCode);
    }

    [Fact]
    public async Task Branches_are_upserted_typed_paged_and_kept_by_id()
    {
        // This client is made without ClientAs, and every branch call below still succeeds.
        var c = app.CreateClient();
        var code = Code("B");
        await c.PostAsync("svc/Branches", Json(new { branch_id = code, branch_name = "Old " + code }));
        // The second post with the same branch_id still answers 201 but renames the existing row,
        // as the single list entry below confirms.
        Assert.Equal(HttpStatusCode.Created, (await c.PostAsync("svc/Branches", Json(new { branch_id = code, branch_name = "New " + code, address = "Jl. A" }))).StatusCode);
        // AutoBranch finds the branch by branch_id, sets branch_type and returns the row with its
        // numeric id.
        var typed = await Read(await c.PostAsync("svc/Branches/AutoBranch", Json(new { branch_id = code, branch_type = 2 })));
        var id = (int)typed["id"];
        var branch = await Get(c, $"svc/Branches/{id}");
        // Status comes back as 1 although neither post sent it.
        Assert.Equal(("New " + code, 2, 1), ((string)branch["branch_name"], (int)branch["branch_type"], (int)branch["status"]));
        Assert.Single(await Get(c, "svc/Branches"), b => (string)b["branch_id"] == code);
        Assert.Equal(HttpStatusCode.NotFound, (await c.GetAsync("svc/Branches/0")).StatusCode);

        // draw is echoed back. The search text is lower-cased and still matches the stored name
        // "New <code>", so matching ignores case.
        var grid = await Get(c, $"svc/Branches/GetDataPaging?draw=2&searchValue=new%20{code.ToLower()}&sortColumn=address&sortDirection=asc&start=0&length=10");
        Assert.Equal((2, 1), ((int)grid["draw"], (int)grid["recordsFiltered"]));
        // The grid adds display texts derived from branch_type 2 and status 1.
        Assert.Equal(("Kantor Wilayah", "Aktif"), ((string)grid["data"][0]["branch_type_text"], (string)grid["data"][0]["status_text"]));

        var added = await c.PostAsync("svc/Branches/PostDataBranch", Json(new { branch_id = code + "C", parent_id = code, branch_type = 3, status = 1 }));
        Assert.Equal(HttpStatusCode.Created, added.StatusCode);
        var childId = (int)(await Read(added))["id"];
        // Numbered by the database, so the next ordinary insert does not clash.
        var next = await c.PostAsync("svc/Branches", Json(new { branch_id = code + "N", branch_name = "Next" }));
        // For example, if the child got id 57, the ordinary post must get 58 in the table, in the
        // response body and in the Location header.
        Assert.Equal(HttpStatusCode.Created, next.StatusCode);
        Assert.Equal(childId + 1, await app.Db(db => db.BRANCHes.Where(b => b.branch_id == code + "N").Select(b => b.id).SingleAsync()));
        Assert.Equal((childId + 1, $"/svc/Branches/{childId + 1}"), ((int)(await Read(next))["id"], next.Headers.Location.AbsolutePath));
        // AutoBranch on a branch_id that was never posted creates the branch with the given type
        // instead of failing.
        var auto = await Read(await c.PostAsync("svc/Branches/AutoBranch", Json(new { branch_id = code + "A", branch_type = 3 })));
        Assert.Equal(3, (int)(await Get(c, $"svc/Branches/{auto["id"]}"))["branch_type"]);
        Assert.Equal(code, (string)(await Get(c, $"svc/Branches/GetDataById/{childId}"))["parent_id"]);
        // PutDataBranch finds the row by the id in the body and returns the updated row. An id
        // that does not exist answers 404.
        var put = await c.PutAsync("svc/Branches/PutDataBranch", Json(new { id = childId, branch_id = code + "C", branch_name = "Child", branch_type = 3 }));
        Assert.Equal("Child", (string)(await Read(put))["branch_name"]);
        Assert.Equal(HttpStatusCode.NotFound, (await c.PutAsync("svc/Branches/PutDataBranch", Json(new { id = 0 }))).StatusCode);
        // After a 204 delete, both a read and a repeated delete answer 404.
        Assert.Equal(HttpStatusCode.NoContent, (await c.DeleteAsync($"svc/Branches/DeleteDataBranch/{childId}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await c.GetAsync($"svc/Branches/GetDataById/{childId}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await c.DeleteAsync($"svc/Branches/DeleteDataBranch/{childId}")).StatusCode);
    }

    [Fact]
    public async Task Printers_are_created_edited_and_reset_and_paper_replacements_need_kiosk_and_printer()
    {
        var c = await app.ClientAs("admin");
        var kd = await Kiosk(c);
        // A second create for the same kiosk answers 200 "Printer already exist" instead of adding
        // a row.
        Assert.Equal((201, "Create Printer success"), await Msg(c, "svc/Printers", new { kd_kiosk = kd, printer_name = "P1" }));
        Assert.Equal((200, "Printer already exist"), await Msg(c, "svc/Printers", new { kd_kiosk = kd }));
        var id = (int)Find(await Get(c, "svc/Printers"), "kd_kiosk", kd)["id"];
        Assert.Equal(HttpStatusCode.NotFound, (await c.GetAsync("svc/Printers/0")).StatusCode);

        Assert.Equal(HttpStatusCode.BadRequest, (await c.PostAsync($"svc/Printers/Edit/{id}", Json(new { id = id + 1, kd_kiosk = kd }))).StatusCode);
        var other = await Kiosk(c, papers: 1);
        // The other kiosk is made with papers: 1. Editing this printer with that kiosk's code
        // answers 404.
        Assert.Equal(HttpStatusCode.NotFound, (await c.PostAsync($"svc/Printers/Edit/{id}", Json(new { id, kd_kiosk = other, printer_name = "P3" }))).StatusCode);
        Assert.Equal(HttpStatusCode.NoContent, (await c.PostAsync($"svc/Printers/Edit/{id}", Json(new { id, kd_kiosk = kd, printer_name = "P2", sn_black = "SB", sn_cyan = "SC", papers_qty = 9 }))).StatusCode);
        // UpdateToner finds the printer by kd_kiosk, not by id. An unknown code gives 404 "Kiosk
        // notfound".
        Assert.Equal((200, "Update toner success"), await Msg(c, "svc/Printers/UpdateToner", new { kd_kiosk = kd, toner_black = 40, toner_cyan = 30 }));
        Assert.Equal((404, "Kiosk notfound"), await Msg(c, "svc/Printers/UpdateToner", new { kd_kiosk = "NOPE" }));
        var printer = await Get(c, $"svc/Printers/{id}");
        Assert.Equal(("P2", "SB", 9, 40, 30), ((string)printer["printer_name"], (string)printer["sn_black"], (int)printer["papers_qty"], (int)printer["toner_black"], (int)printer["toner_cyan"]));

        // Reset is a GET that answers 204 and writes four toner rows in the order Black, Cyan,
        // Magenta, Yellow. Each row takes the printer's serial for its colour (empty for the two
        // never set), percentage 100, remaining 0 and the printer name.
        Assert.Equal(HttpStatusCode.NoContent, (await c.GetAsync($"svc/Printers/Reset/{id}")).StatusCode);
        var toners = (await Get(c, "svc/Toner")).Where(t => (string)t["kd_kiosk"] == kd).OrderBy(t => (int)t["id"]).ToList();
        Assert.Equal(new[] { "Black:SB", "Cyan:SC", "Magenta:", "Yellow:" }, toners.Select(t => $"{t["color"]}:{t["serial_number_toner"]}"));
        Assert.All(toners, t => Assert.Equal((100, 0, "P2"), ((int)t["toner_percentage"], (int)t["remaining_toner"], (string)t["printer_name"])));
        Assert.DoesNotContain(await Get(c, "svc/Toner"), t => (string)t["kd_kiosk"] == other);
        // The two rows are seeded with different created_at values. Sorting by
        // created_at_formatted must put the earlier one first, so the sort follows the stored
        // timestamp. The literal text null as searchValue is treated as no search, so the rows
        // written by Reset are listed too.
        await app.Db(db => { db.TONERs.AddRange(new TONER { kd_kiosk = kd, serial_number_toner = "JAN", created_at = new DateTime(2025, 1, 2) }, new TONER { kd_kiosk = kd, serial_number_toner = "FEB", created_at = new DateTime(2025, 2, 1) }); return db.SaveChangesAsync(); });
        var byDate = await Get(c, $"svc/Toner/GetDataPaging/{kd}?searchValue=null&sortColumn=created_at_formatted&sortDirection=asc&length=10");
        Assert.Equal(new[] { "JAN", "FEB" }, byDate["data"].Take(2).Select(t => (string)t["serial_number_toner"]));

        // Anonymous objects support with, so each refusal below changes only kd_kiosk.
        var replace = new { kd_kiosk = kd, gramation = 80, remaining_paper = 5, amount_added = 100, start_kd_blangko = "A1" + kd, end_kd_blangko = "A100", created_by = "tech" };
        Assert.Equal((200, "Replace Papers success"), await Msg(c, "svc/Papers/Replacement", replace));
        Assert.Equal((404, "Paper notfound"), await Msg(c, "svc/Papers/Replacement", replace with { kd_kiosk = "NOPE" }));
        // An unknown code fails on the paper lookup first. A fresh kiosk with no printer gets past
        // that lookup and fails on the printer.
        Assert.Equal((404, "Printer notfound"), await Msg(c, "svc/Papers/Replacement", replace with { kd_kiosk = await Kiosk(c) }));
        // The paper row takes printer_name from the kiosk's printer at replacement time.
        Assert.Equal("P2", (string)Find(await Get(c, "svc/Papers"), "start_kd_blangko", "A1" + kd)["printer_name"]);
        // a100 matches end_kd_blangko A100 without regard to case. Both totals are 1 because this
        // kiosk has a single paper row.
        var grid = await Get(c, $"svc/Papers/GetDataPaging/{kd}?searchValue=a100&sortColumn=gramation&sortDirection=asc&length=10");
        Assert.Equal((1, 1, 100, 5), ((int)grid["recordsTotal"], (int)grid["recordsFiltered"], (int)grid["data"][0]["amount_added"], (int)grid["data"][0]["remaining_paper"]));
    }

    [Fact]
    public async Task Master_fields_error_codes_and_access_logs_are_kept()
    {
        // The master-field, error-code and log routes all answer a client made without ClientAs.
        var c = app.CreateClient();
        var key = Code("F");
        var created = await c.PostAsync("svc/Msfields", Json(new { field_key = key, field_text = "One", seq = 2, status = 1 }));
        Assert.Equal(HttpStatusCode.Created, created.StatusCode);
        var id = (int)Find(await Get(c, "svc/Msfields"), "field_key", key)["id"];
        Assert.Equal((id, $"/svc/Msfields/{id}"), ((int)(await Read(created))["id"], created.Headers.Location.AbsolutePath));
        // Posting an existing id updates that row in place, so text and seq change and no new row
        // appears.
        await c.PostAsync("svc/Msfields", Json(new { id, field_key = key, field_text = "Two", seq = 3, status = 1 }));
        Assert.Equal(("Two", 3), ((string)(await Get(c, $"svc/Msfields/{id}"))["field_text"], (int)(await Get(c, $"svc/Msfields/{id}"))["seq"]));
        Assert.Equal(HttpStatusCode.NotFound, (await c.GetAsync("svc/Msfields/0")).StatusCode);
        // The key is searched lower-cased and the result is sorted by seq descending. Exactly one
        // row matches.
        var grid = await Get(c, $"svc/Msfields/GetDataPaging?searchValue={key.ToLower()}&sortColumn=seq&sortDirection=desc&length=10");
        Assert.Equal((1, id), ((int)grid["recordsFiltered"], (int)grid["data"][0]["id"]));

        // Error codes are seeded directly in the database and only read through svc/ErrorCode.
        await app.Db(db => { db.ERROR_CODEs.Add(new ERROR_CODE { code = key, name = "Paper jam" }); return db.SaveChangesAsync(); });
        Assert.Equal("Paper jam", (string)Find(await Get(c, "svc/ErrorCode"), "code", key)["name"]);

        // Posts an access-log row under this test's key and returns the new row's id.
        async Task<int> Log(string endpoint) => (int)(await Read(await c.PostAsync("svc/LogAccess/PostData", Json(new { user_id = key, username = "u", endpoint }))))["id"];
        var first = await Log("svc/Kiosks");
        Assert.Equal(("u", key), ((string)(await Get(c, $"svc/LogAccess/GetDataById/{first}"))["username"], (string)(await Get(c, $"svc/LogAccess/GetDataById/{first}"))["user_id"]));
        // UpdateData takes the id from the route and returns the stored row. Id 0 answers 404.
        var updated = await Read(await c.PutAsync($"svc/LogAccess/UpdateData/{first}", Json(new { user_id = key, username = "v", role = "admin" })));
        Assert.Equal(("v", "admin"), ((string)updated["username"], (string)updated["role"]));
        Assert.Equal(HttpStatusCode.NotFound, (await c.PutAsync("svc/LogAccess/UpdateData/0", Json(new { }))).StatusCode);
        // DeleteById answers 200 rather than 204, and a repeated call answers 404.
        Assert.Equal(HttpStatusCode.OK, (await c.DeleteAsync($"svc/LogAccess/DeleteById/{first}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await c.DeleteAsync($"svc/LogAccess/DeleteById/{first}")).StatusCode);
        // Tuple elements are evaluated left to right, so a is created before b. DeleteRange a..b
        // removes both end rows, after which nothing with the key is left and a repeated call
        // answers 404.
        var (a, b) = (await Log("a"), await Log("b"));
        Assert.Equal(2, (await Get(c, "svc/LogAccess")).Count(l => (string)l["user_id"] == key));
        Assert.Equal(HttpStatusCode.OK, (await c.DeleteAsync($"svc/LogAccess/DeleteRange/{a}/{b}")).StatusCode);
        Assert.DoesNotContain(await Get(c, "svc/LogAccess"), l => (string)l["user_id"] == key);
        Assert.Equal(HttpStatusCode.NotFound, (await c.DeleteAsync($"svc/LogAccess/DeleteRange/{a}/{b}")).StatusCode);
    }
}
