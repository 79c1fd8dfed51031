/*
 * Tests for the reprint request endpoints: the role and status masters, storing and editing
 * requests, the request list, the verification queue and its decisions, the report list, and the
 * link check and reset calls. Branches calls Statuses first, so status ids 2, 3 and 4 read as
 * Diajukan, Disetujui and Ditolak in the lists. It then builds a type 2 branch over a type 3
 * branch holding k1, plus a separate type 3 branch holding k2, and the scope tests count what each
 * caller sees. Row posts requests through the field client c, and Stored and Newest read rows
 * back.
 */
using System.Net;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json.Linq;
using SignalBroker.Models;
using Xunit;
using static SignalBroker.Tests.AppFixture;

namespace SignalBroker.Tests;

/// <summary>Reprint requests, their verification, the role and status masters and the reprint report.</summary>
[Collection("app")]
public class UlangCetakTests(AppFixture app)
{
    /// <summary>
    /// xUnit builds a new instance for each test, so c starts without an Authorization header in
    /// every test; only the masters test sets one, for itself.
    /// </summary>
    readonly HttpClient c = app.CreateClient();

    /// <summary>Status texts 1-4 through the master, once per run.</summary>
    async Task Statuses()
    {
        // This admin client shadows the field c.
        var c = await app.ClientAs("admin");
        // The four are posted only when the master is empty, in this order, so on an empty table
        // they take the first ids.
        if ((await Read(await c.GetAsync("svc/StatusUlangCetak/GetAllData"))).Any()) return;
        foreach (var s in new[] { "Draft", "Diajukan", "Disetujui", "Ditolak" })
            await c.PostAsync("svc/StatusUlangCetak/PostData", Json(new { status = s }));
    }

    /// <summary>A type-2 branch over a type-3 branch holding kiosk k1, and kiosk k2 elsewhere.</summary>
    async Task<(string parent, string branch, string k1, string k2)> Branches()
    {
        await Statuses();
        var (p, b, o, k1, k2) = (Code("T"), Code("T"), Code("T"), Code("T"), Code("T"));
        await app.Db(db =>
        {
            // p has type 2, b has type 3 with parent p, and o has type 3 with no parent; only k1
            // sits under p.
            db.BRANCHes.AddRange(new BRANCH { branch_id = p, branch_type = 2 }, new BRANCH { branch_id = b, parent_id = p, branch_type = 3 }, new BRANCH { branch_id = o, branch_type = 3 });
            db.KIOSKs.AddRange(new KIOSK { kd_kiosk = k1, branch_id = b, location = "Loc " + k1 }, new KIOSK { kd_kiosk = k2, branch_id = o, location = "Loc " + k2 });
            return db.SaveChangesAsync();
        });
        return (p, b, k1, k2);
    }

    /// <summary>A user whose user_id is upper case, as the branch and access-group lookups compare it.</summary>
    async Task<USER> User(string role, string branch = null)
    {
        var u = await app.AddUser($"{role}-{Guid.NewGuid():N}@kiosk.example", "x", role, branch_id: branch);
        // The user is reloaded, its user_id upper-cased and saved, and the stored row returned, so
        // tests pass the upper-case id as pengajuan_by or verifikator_by.
        return await app.Db(async db => { var r = await db.USERs.FindAsync(u.id); r.user_id = r.user_id.ToUpper(); await db.SaveChangesAsync(); return r; });
    }

    /// <summary>A client logged in as that user (User stores the password "x"); the lists take the caller from its token.</summary>
    async Task<HttpClient> As(USER u)
    {
        var client = app.CreateClient();
        var token = (string)(await Read(await client.PostAsync("api/Auth/login", Json(new { u.email, password = "x" }))))["token"];
        client.DefaultRequestHeaders.Authorization = new("Bearer", token);
        return client;
    }

    /// <summary>
    /// Posts one request and returns its new id. status and status_updated are set separately: rows
    /// with status_updated 3 drop out of the pending lists. pengajuan_at and created_at default to
    /// now.
    /// </summary>
    async Task<int> Row(string kiosk, string code, int status, int statusUpdated, string ket = "rusak", DateTime? at = null, string by = null) =>
        (int)(await Read(await c.PostAsync("svc/UlangCetak/PostData", Json(new
        {
            kd_kiosk = kiosk, kd_blangko = code, no_berkas = "B1", tahun = "2026", keterangan = ket, status,
            status_updated = statusUpdated, pengajuan_by = by, pengajuan_at = at ?? DateTime.Now, created_at = at ?? DateTime.Now
        }))))["id"];

    async Task<JToken> Get(string url) => await Read(await c.GetAsync(url));
    /// <summary>
    /// AsNoTracking reads the row as it is stored now, without reusing a tracked entity.
    /// </summary>
    Task<ULANG_CETAK> Stored(int id) => app.Db(db => db.ULANG_CETAKs.AsNoTracking().FirstAsync(x => x.id == id));
    /// <summary>
    /// The highest id with that form code and status, which is the row a decision endpoint most
    /// recently wrote.
    /// </summary>
    Task<ULANG_CETAK> Newest(string code, int status) => app.Db(db => db.ULANG_CETAKs.AsNoTracking().OrderByDescending(x => x.id).FirstAsync(x => x.kd_blangko == code && x.status == status));
    static string Text(HttpResponseMessage r) => r.Content.ReadAsStringAsync().Result;
    static string[] Codes(JToken list) => list["data"].Select(x => (string)x["kd_blangko"]).ToArray();

    [Fact]
    public async Task Role_and_status_masters_create_read_update_and_delete()
    {
        // The masters answer a logged-in web screen only.
        Assert.Equal(HttpStatusCode.Unauthorized, (await c.PostAsync("svc/RoleUser/PostData", Json(new { role_name = "r0" }))).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await c.GetAsync("svc/StatusUlangCetak/GetAllData")).StatusCode);
        // The admin's bearer header is copied onto c, so every call after this point runs as
        // admin.
        c.DefaultRequestHeaders.Authorization = (await app.ClientAs("admin")).DefaultRequestHeaders.Authorization;
        var first = (int)(await Read(await c.PostAsync("svc/RoleUser/PostData", Json(new { role_name = "r1", description = "satu" }))))["id"];
        var id = (int)(await Read(await c.PostAsync("svc/RoleUser/PostData", Json(new { role_name = "r2", description = "dua" }))))["id"];
        // Two posts in a row get consecutive ids.
        Assert.Equal(first + 1, id);
        Assert.Contains(await Get("svc/RoleUser/GetAllData"), r => (int)r["id"] == id);
        Assert.Equal(HttpStatusCode.OK, (await c.PutAsync("svc/RoleUser/UpdateData", Json(new { id, role_name = "r2x", description = "d", updated_by = "U1" }))).StatusCode);
        Assert.Equal("r2x", (string)(await Get($"svc/RoleUser/GetDataById/{id}"))["role_name"]);
        Assert.Equal("Data not found", Text(await c.PutAsync("svc/RoleUser/UpdateData", Json(new { id = 999999, role_name = "x" }))));
        Assert.Equal($"Role with ID {id} has been deleted successfully.", Text(await c.DeleteAsync($"svc/RoleUser/DeletedData/{id}")));
        // After deletion both the lookup and a second delete give 404.
        Assert.Equal(HttpStatusCode.NotFound, (await c.GetAsync($"svc/RoleUser/GetDataById/{id}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await c.DeleteAsync($"svc/RoleUser/DeletedData/{id}")).StatusCode);

        // Statuses makes sure the four base statuses exist, so the new one's id is above 4.
        await Statuses();
        var sid = (int)(await Read(await c.PostAsync("svc/StatusUlangCetak/PostData", Json(new { status = "Arsip" }))))["id"];
        Assert.True(sid > 4);
        // The report status list leaves out id 1 but includes added statuses.
        var report = await Get("svc/StatusUlangCetak/GetStatusReportUlangCetak");
        Assert.DoesNotContain(report, s => (int)s["id"] == 1);
        Assert.Contains(report, s => (int)s["id"] == sid);
        var updated = await Read(await c.PutAsync($"svc/StatusUlangCetak/UpdateData/{sid}", Json(new { status = "Arsip2", description = "lama" })));
        Assert.Equal("Arsip2", (string)updated["status"]);
        Assert.NotNull((DateTime?)updated["updated_at"]);
        Assert.Equal("Arsip2", (string)(await Get($"svc/StatusUlangCetak/GetDataById/{sid}"))["status"]);
        Assert.Equal(HttpStatusCode.OK, (await c.DeleteAsync($"svc/StatusUlangCetak/DeleteData/{sid}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await c.GetAsync($"svc/StatusUlangCetak/GetDataById/{sid}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await c.PutAsync($"svc/StatusUlangCetak/UpdateData/{sid}", Json(new { status = "x" }))).StatusCode);
    }

    [Fact]
    public async Task Request_records_are_stored_changed_deleted_and_told_as_history_with_names()
    {
        var (_, _, k1, _) = await Branches();
        var (asker, verifier) = (await User("user"), await User("verifikator"));
        var code = k1 + "H";
        // The request row: status 2 and status_updated 3, asked by the upper-case user id.
        var id = await Row(k1, code, 2, 3, by: asker.user_id);
        // A second row for the same form with status 3 and a verifier.
        var approval = (int)(await Read(await c.PostAsync("svc/UlangCetak/PostData", Json(new { kd_kiosk = k1, kd_blangko = code, status = 3, pengajuan_by = asker.user_id, verifikator_by = verifier.user_id, created_at = DateTime.Now }))))["id"];
        Assert.Contains(await Get("svc/UlangCetak/GetAllData"), r => (int)r["id"] == id);
        Assert.Equal(2, (await Get($"svc/UlangCetak/GetDataByKdBlangko/{code}")).Count());

        var history = await Get($"svc/UlangCetak/GetHistoryDataByKdBlangko/{code}");
        // History lists the form's rows newest first, named by status text, with pengajuan_by and
        // verifikator_by shown as usernames and an empty string where no verifier is set.
        Assert.Equal(new[] { approval, id }, history.Select(h => (int)h["id"]));
        Assert.Equal(new[] { "Disetujui", "Diajukan" }, history.Select(h => (string)h["statusAjuDanVerif"]));
        Assert.All(history, h => Assert.Equal(asker.username, (string)h["pengajuan_by"]));
        Assert.Equal(new[] { verifier.username, "" }, history.Select(h => (string)h["verifikator_by"]));

        // The update replaces keterangan and status_updated and returns the saved row.
        var put = await c.PutAsync($"svc/UlangCetak/UpdateData/{id}", Json(new { kd_kiosk = k1, kd_blangko = code, keterangan = "sobek", status = 2, status_updated = 4 }));
        Assert.Equal("sobek", (string)(await Read(put))["keterangan"]);
        Assert.Equal(4, (int)(await Get($"svc/UlangCetak/GetDataById/{id}"))["status_updated"]);
        Assert.Equal(HttpStatusCode.NotFound, (await c.PutAsync("svc/UlangCetak/UpdateData/999999", Json(new { kd_blangko = code }))).StatusCode);
        // Deleting answers with a text message; afterwards the id gives 404 on lookup and on a
        // second delete.
        Assert.Equal($"Data with ID {id} has been deleted.", Text(await c.DeleteAsync($"svc/UlangCetak/DeleteData/{id}")));
        Assert.Equal(HttpStatusCode.NotFound, (await c.GetAsync($"svc/UlangCetak/GetDataById/{id}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await c.DeleteAsync($"svc/UlangCetak/DeleteData/{id}")).StatusCode);
    }

    [Fact]
    public async Task Request_list_shows_the_newest_submitted_request_per_form_in_the_callers_kiosks()
    {
        var (parent, branch, k1, k2) = await Branches();
        // Two submitted requests for form A an hour apart; only the later one, 'baru', is expected
        // in the lists.
        await Row(k1, k1 + "A", 2, 2, "lama", new DateTime(2026, 2, 1, 9, 0, 0));
        await Row(k1, k1 + "A", 2, 2, "baru", new DateTime(2026, 2, 1, 10, 0, 0));
        // Form C has status 3, is not a submitted request, and no list shows it.
        await Row(k1, k1 + "C", 3, 3);
        // Form B belongs to k2, outside the parent branch, and is dated before A.
        await Row(k2, k1 + "B", 2, 2, at: new DateTime(2026, 1, 2));
        async Task<JToken> List(HttpClient by, string q) => await Read(await by.GetAsync("svc/UlangCetak/GetDataPaging?" + q + "&start=0&length=10&draw=3"));

        // Without a bearer token the list answers 401.
        Assert.Equal(HttpStatusCode.Unauthorized, (await c.GetAsync($"svc/UlangCetak/GetDataPaging?loginType=sso&userId={parent}")).StatusCode);
        // SSO mode takes the office from userId; the parent id, sent lower case, reaches k1
        // through its child branch, so only A shows, with location, status text and the echoed
        // draw.
        var sso = await List(await app.ClientAs("user"), $"loginType=sso&userId={parent.ToLower()}");
        Assert.Equal(new[] { k1 + "A" }, Codes(sso));
        Assert.Equal(("baru", "Loc " + k1, "Diajukan", 3), ((string)sso["data"][0]["keterangan"], (string)sso["data"][0]["locationKiosk"], (string)sso["data"][0]["status_updated_text"], (int)sso["draw"]));
        var user = await User("user", branch);
        // In web mode the caller is found by emailUser, matched regardless of case, and scoped
        // through the user's branch.
        Assert.Equal(new[] { k1 + "A" }, Codes(await List(await As(user), $"loginType=web&emailUser={user.email.ToUpper()}")));
        var branchless = await User("user");
        // A user with no branch sees nothing.
        Assert.Empty(Codes(await List(await As(branchless), $"loginType=web&emailUser={branchless.email}")));
        var engineer = await User("engineer", branch);
        await app.CreateClient().PostAsync("svc/Engineers/AddKiosk", Json(new { user_id = engineer.user_id, kd_kiosk = k2 }));
        // An engineer of branch b linked to k2 sees only B, so the engineer's scope comes from the
        // link, not the branch.
        Assert.Equal(new[] { k1 + "B" }, Codes(await List(await As(engineer), $"loginType=web&emailUser={engineer.email}")));

        var adminUser = await User("admin");
        var (admin, who) = (await As(adminUser), $"loginType=web&emailUser={adminUser.email}");
        // The admin sees every kiosk; the lower-case search matches A and B, so recordsFiltered is
        // 2, and start 1 with length 1 under kd_blangko ascending returns the second one, B.
        var page = await List(admin, $"{who}&searchValue={k1.ToLower()}&sortColumn=kd_blangko&sortDirection=asc&start=1&length=1");
        Assert.Equal(2, (int)page["recordsFiltered"]);
        Assert.True((int)page["recordsTotal"] >= 2);
        Assert.Equal(new[] { k1 + "B" }, Codes(page));
        // Sorting by pengajuan_at_text ascending follows time: B, dated a month before A, comes
        // first.
        Assert.Equal(new[] { k1 + "B", k1 + "A" }, Codes(await List(admin, $"{who}&searchValue={k1}&sortColumn=pengajuan_at_text&sortDirection=asc")));

        // A web request without emailUser is answered 500 with a fixed message.
        var broken = await admin.GetAsync("svc/UlangCetak/GetDataPaging?loginType=web");
        Assert.Equal(HttpStatusCode.InternalServerError, broken.StatusCode);
        Assert.Equal("Terjadi kesalahan internal pada server.", (string)(await Read(broken))["message"]);
    }

    [Fact]
    public async Task Verification_queue_lists_and_counts_pending_forms_in_scope()
    {
        var (parent, branch, k1, k2) = await Branches();
        // pending has status_updated 2; decided has status_updated 3, leaves the queue but stays
        // in GetAllData.
        var pending = await Row(k1, k1 + "A", 2, 2, at: new DateTime(2026, 2, 1));
        var decided = await Row(k1, k1 + "D", 2, 3);
        await Row(k2, k1 + "B", 2, 2, at: new DateTime(2026, 1, 2));
        async Task<JToken> List(HttpClient by, string q) => await Read(await by.GetAsync("svc/PermintaanVerifikasi/GetDataPaging?" + q + "&start=0&length=10"));

        Assert.Equal(HttpStatusCode.Unauthorized, (await c.GetAsync($"svc/PermintaanVerifikasi/GetDataPaging?loginType=SSO&kantorId={branch}")).StatusCode);
        var token = await app.ClientAs("user");
        // SSO mode takes the office from kantorId, lower case accepted; branch b holds k1, so only
        // A is pending in scope.
        var sso = await List(token, $"loginType=SSO&kantorId={branch.ToLower()}");
        Assert.Equal(new[] { k1 + "A" }, Codes(sso));
        Assert.Equal(("Loc " + k1, k1, "Diajukan"), ((string)sso["data"][0]["locationKiosk"], (string)sso["data"][0]["kd_kiosk"], (string)sso["data"][0]["status_updated_text"]));
        Assert.NotEqual("", (string)sso["data"][0]["created_at_text"]);
        // A user of the parent branch sees the child branch's kiosk k1.
        var user = await User("user", parent);
        Assert.Equal(new[] { k1 + "A" }, Codes(await List(await As(user), $"loginType=web&emailUser={user.email}")));
        var branchless = await User("user");
        Assert.Empty(Codes(await List(await As(branchless), $"loginType=web&emailUser={branchless.email}")));
        var admin = await User("sa");
        var who = $"loginType=web&emailUser={admin.email}&searchValue={k1}";
        // The sa role sees both pending forms across kiosks, B before A, with or without the
        // pengajuan_at_text sort.
        Assert.Equal(new[] { k1 + "B", k1 + "A" }, Codes(await List(await As(admin), who)));
        Assert.Equal(new[] { k1 + "B", k1 + "A" }, Codes(await List(await As(admin), who + "&sortColumn=pengajuan_at_text&sortDirection=asc")));
        // Without loginType the queue answers 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await token.GetAsync("svc/PermintaanVerifikasi/GetDataPaging")).StatusCode);

        // HasPendingData counts pending forms under the parent or under the branch itself, id case
        // ignored; only A counts, since B sits under another branch.
        Assert.Equal(1, (int)(await Get($"svc/PermintaanVerifikasi/HasPendingData/{parent}"))["count"]);
        Assert.Equal(1, (int)(await Get($"svc/PermintaanVerifikasi/HasPendingData/{branch.ToLower()}"))["count"]);
        // Unknown branch ids and a branch_type of 4 are answered with plain-text messages.
        Assert.Equal("Branch tidak ditemukan", Text(await c.GetAsync("svc/PermintaanVerifikasi/HasPendingData/NOPE")));
        var odd = Code("T");
        await app.Db(db => { db.BRANCHes.Add(new BRANCH { branch_id = odd, branch_type = 4 }); return db.SaveChangesAsync(); });
        Assert.Equal("Tipe branch tidak valid", Text(await c.GetAsync($"svc/PermintaanVerifikasi/HasPendingData/{odd}")));

        var all = (await Get("svc/PermintaanVerifikasi/GetAllData")).Select(r => (int)r["id"]).ToList();
        Assert.Contains(pending, all);
        Assert.Contains(decided, all);
    }

    [Fact]
    public async Task Rejection_and_the_body_driven_decisions_are_recorded()
    {
        var (_, branch, k1, _) = await Branches();
        string code = k1 + "R", kept = k1 + "S", refused = k1 + "T";
        // pengajuan_by is a plain text here and is later copied onto the decision row.
        var id = await Row(k1, code, 2, 2, by: "ASKER");
        // A status 4 decision: the request row gets status_updated 4 with created_by V2 as both
        // verifikator_by and updated_by, and a new status 4 row keeps keterangan, verifikator_by
        // V1 and the asker.
        var reply = await c.PostAsync("svc/PermintaanVerifikasi/VerifikasiData", Json(new { id, kantor_id = branch, status = 4, keterangan = "buram", verifikator_by = "V1", created_by = "V2" }));
        Assert.Equal($"Permohonan Kode Blangko {code} Ditolak", Text(reply));
        var asked = await Stored(id);
        Assert.Equal((4, "V2", "V2"), (asked.status_updated, asked.verifikator_by, asked.updated_by));
        var refusal = await Newest(code, 4);
        Assert.Equal(("buram", "V1", "ASKER"), (refusal.keterangan, refusal.verifikator_by, refusal.pengajuan_by));
        // An unknown kantor_id gives its own message; an unknown id gives 404.
        Assert.StartsWith("Kode kantor id tidak ditemukan", Text(await c.PostAsync("svc/PermintaanVerifikasi/VerifikasiData", Json(new { id, kantor_id = "NOPE", status = 4 }))));
        var missing = await c.PostAsync("svc/PermintaanVerifikasi/VerifikasiData", Json(new { id = int.MaxValue, kantor_id = branch, status = 4 }));
        Assert.Equal((HttpStatusCode.NotFound, "Data tidak ditemukan"), (missing.StatusCode, Text(missing)));

        // A pending request for a form that already has a print and a used form record (status 3),
        // so approval can be seen undoing both.
        await Row(k1, kept, 2, 2);
        await app.Db(db =>
        {
            db.PRINTs.Add(new PRINT { kd_kiosk = k1, no_blangko = kept });
            db.BLANGKOs.Add(new BLANGKO { kd_kiosk = k1, kd_blangko = kept, status = 3, used_by = "K", used_at = DateTime.Now });
            return db.SaveChangesAsync();
        });
        var at = new DateTime(2026, 3, 4, 5, 6, 7);
        var body = new { kd_kiosk = k1, kd_blangko = kept, no_berkas = "B1", tahun = "2026", status = 3, status_updated = 3, verifikator_by = "V3", verifikator_at = at, created_by = "V3", created_at = at, updated_at = at };
        // VerifikasiDataSetuju takes its data from the body: the pending row gets status_updated
        // 3, a status 3 row is added with the body's verifikator_at, the form's prints are marked
        // deleted, and the form returns to status 2, 'Tersedia', with used_by and used_at cleared.
        Assert.Equal("Data berhasil disimpan. Pengajuan berhasil disetujui", Text(await c.PostAsync("svc/PermintaanVerifikasi/VerifikasiDataSetuju", Json(body))));
        Assert.Equal((3, at), ((await Newest(kept, 2)).status_updated, (await Newest(kept, 3)).verifikator_at));
        Assert.True(await app.Db(db => db.PRINTs.Where(p => p.no_blangko == kept).AllAsync(p => p.is_deleted)));
        var form = await app.Db(db => db.BLANGKOs.AsNoTracking().FirstAsync(b => b.kd_blangko == kept));
        Assert.Equal((2, "Tersedia", (string)null, (DateTime?)null), (form.status, form.description, form.used_by, form.used_at));

        await Row(k1, refused, 2, 2);
        // The refusal sets the pending row's status_updated to 4; a form with no request gives
        // 404.
        Assert.Equal("Data berhasil disimpan. Pengajuan berhasil ditolak.", Text(await c.PostAsync("svc/PermintaanVerifikasi/VerifikasiDataTolak", Json(body with { kd_blangko = refused, status = 4, status_updated = 4 }))));
        Assert.Equal(4, (await Newest(refused, 2)).status_updated);
        var none = await c.PostAsync("svc/PermintaanVerifikasi/VerifikasiDataTolak", Json(new { kd_blangko = Code("T") }));
        Assert.Equal((HttpStatusCode.NotFound, "Data tidak ditemukan"), (none.StatusCode, Text(none)));
    }

    [Fact]
    public async Task Report_lists_requests_by_status_and_location_in_the_callers_kiosks()
    {
        var (parent, branch, k1, k2) = await Branches();
        // A is pending, E is approved (status_updated 3) and dated before A, and B on k2 is
        // refused (4); the search k1 matches all three codes.
        await Row(k1, k1 + "A", 2, 2, at: new DateTime(2026, 2, 1));
        await Row(k1, k1 + "E", 2, 3, at: new DateTime(2026, 1, 2));
        await Row(k2, k1 + "B", 2, 4);
        string Url(string q) => $"svc/ReportUlangCetak/GetDataPaging?{q}&start=0&length=10&searchValue={k1}";
        async Task<JToken> List(HttpClient by, string q) => await Read(await by.GetAsync(Url(q)));

        Assert.Equal(HttpStatusCode.Unauthorized, (await c.GetAsync(Url($"loginType=sso&userId={parent}"))).StatusCode);
        var adminUser = await User("admin");
        var (admin, who) = (await As(adminUser), $"loginType=web&emailUser={adminUser.email}");
        Assert.Equal(3, (int)(await List(admin, who))["recordsFiltered"]);
        // status filters on status_updated, so 3 returns only E; locationKiosk here joins location
        // and kiosk code with ' - '.
        var approved = await List(admin, who + "&status=3");
        Assert.Equal(new[] { k1 + "E" }, Codes(approved));
        Assert.Equal(($"Loc {k1} - {k1}", "Disetujui"), ((string)approved["data"][0]["locationKiosk"], (string)approved["data"][0]["status_updated_text"]));
        // location filters by kiosk code.
        Assert.Equal(new[] { k1 + "B" }, Codes(await List(admin, who + $"&location={k2}")));
        var unsorted = await admin.GetAsync(Url(who + "&sortColumn=kd_blangko"));
        Assert.Equal((HttpStatusCode.BadRequest, new NullReferenceException().Message), (unsorted.StatusCode, Text(unsorted)));
        var user = await User("user", branch);
        // A user of branch b sees E and A of k1, the earlier first, in both the default order and
        // the pengajuan_at_text sort.
        Assert.Equal(new[] { k1 + "E", k1 + "A" }, Codes(await List(await As(user), $"loginType=web&emailUser={user.email}")));
        Assert.Equal(new[] { k1 + "E", k1 + "A" }, Codes(await List(await As(user), $"loginType=web&emailUser={user.email}&sortColumn=pengajuan_at_text&sortDirection=asc")));
        var branchless = await User("user");
        Assert.Equal(0, (int)(await List(await As(branchless), $"loginType=web&emailUser={branchless.email}"))["recordsFiltered"]);
        // SSO with the parent id gives the same two forms.
        Assert.Equal(new[] { k1 + "E", k1 + "A" }, Codes(await List(admin, $"loginType=sso&userId={parent}")));
        // A verifikator in web mode without emailUser sees all three.
        Assert.Equal(3, (int)(await List(await As(await User("verifikator")), "loginType=web"))["recordsFiltered"]);
    }

    // The tests below call the Veldavia stand-in (127.0.0.1:5080) with its seeded triples.

    [Fact]
    public async Task Submitting_and_approving_a_request_goes_through_veldavia()
    {
        // branch holds kiosk KSK001 with a printed, used form BLK0101; empty is a type 3 branch
        // with no kiosk.
        var (branch, empty) = (Code("T"), Code("T"));
        await app.Db(db =>
        {
            db.BRANCHes.AddRange(new BRANCH { branch_id = branch, branch_type = 3 }, new BRANCH { branch_id = empty, branch_type = 3 });
            db.KIOSKs.Add(new KIOSK { kd_kiosk = "KSK001", branch_id = branch, location = "Loc KSK001" });
            db.PRINTs.Add(new PRINT { kd_kiosk = "KSK001", no_blangko = "BLK0101" });
            db.BLANGKOs.Add(new BLANGKO { kd_kiosk = "KSK001", kd_blangko = "BLK0101", status = 3, used_by = "K" });
            return db.SaveChangesAsync();
        });
        // A valid submission; each variant below changes one field to trip one check.
        var ask = new { kantor_id = branch.ToLower(), kd_blangko = "BLK0101", no_berkas = "BRK001", tahun = "2026", keterangan = "kertas macet", created_by = "ASKER", verifikator_by = "V1" };
        Task<HttpResponseMessage> Create(object body) => c.PostAsync("svc/UlangCetak/CreateUlangCetak", Json(body));

        // An empty keterangan is refused with a fixed text.
        Assert.Equal("Param harus terisi. tidak boleh kosong", Text(await Create(ask with { keterangan = "" })));
        Assert.StartsWith("Kode kantor id tidak ditemukan", Text(await Create(ask with { kantor_id = "NOPE" })));
        Assert.StartsWith("Kode kiosk tidak ada", Text(await Create(ask with { kantor_id = empty })));
        // A file number the link check does not tie to the form gives 400 with a non-empty body.
        var unlinked = await Create(ask with { no_berkas = "BRK999" });
        Assert.Equal(HttpStatusCode.BadRequest, unlinked.StatusCode);
        Assert.NotEqual("", Text(unlinked));
        // The valid request is created only here, after the failed variants, and posting it again
        // is refused as a duplicate.
        Assert.Equal("Data berhasil dibuat", Text(await Create(ask)));
        Assert.StartsWith("Data dengan nomer blangko tersebut sudah ada", Text(await Create(ask)));
        // The stored request takes its kiosk from the branch, status_updated 2 and the creator as
        // pengajuan_by.
        var request = await Newest("BLK0101", 2);
        Assert.Equal(("KSK001", 2, "ASKER"), (request.kd_kiosk, request.status_updated, request.pengajuan_by));

        // Approving adds a status 3 row with the keterangan 'Oke disetujui' and the asker copied,
        // marks the form's prints deleted and sets the form back to status 2.
        var approve = await c.PostAsync("svc/PermintaanVerifikasi/VerifikasiData", Json(new { request.id, kantor_id = branch, status = 3, verifikator_by = "V1", created_by = "V2" }));
        Assert.Equal("Permohonan Kode Blangko BLK0101 Disetujui", Text(approve));
        Assert.Equal(3, (await Stored(request.id)).status_updated);
        Assert.Equal(("Oke disetujui", "ASKER"), ((await Newest("BLK0101", 3)).keterangan, (await Newest("BLK0101", 3)).pengajuan_by));
        Assert.True(await app.Db(db => db.PRINTs.Where(p => p.no_blangko == "BLK0101").AllAsync(p => p.is_deleted)));
        Assert.Equal(2, await app.Db(db => db.BLANGKOs.Where(b => b.kd_blangko == "BLK0101").Select(b => b.status).FirstAsync()));
    }

    [Fact]
    public async Task Veldavia_link_check_and_reset_on_their_own_pass_its_answer_through()
    {
        var form = new { KodeBlanko = "BLK0103", NoBerkas = "BRK003", Tahun = "2026" };
        Task<HttpResponseMessage> Check(string kiosk, object body) => c.PostAsync($"svc/UlangCetak/VeldaviaCekLinkedBlanko/{kiosk}", Json(body));
        // The link check passes the answer through: error false for a known kiosk, a fixed refusal
        // text for an unknown one.
        Assert.False((bool)(await Read(await Check("KSK002", form)))["error"]);
        Assert.Equal("UnAuthorized Api VELDAVIA", Text(await Check("NOSUCH", form)));

        var reset = new { kd_blangko = "BLK0103", no_berkas = "BRK003", tahun = "2026" };
        Task<HttpResponseMessage> Reset(string kiosk) => c.PostAsync($"svc/PermintaanVerifikasi/VeldaviaResetStatusCetak/{kiosk}", Json(reset));
        // The reset answers the same way, but an unknown kiosk gets 400.
        Assert.False((bool)(await Read(await Reset("KSK002")))["error"]);
        var unknown = await Reset("NOSUCH");
        Assert.Equal((HttpStatusCode.BadRequest, "UnAuthorized Api VELDAVIA"), (unknown.StatusCode, Text(unknown)));
    }
}
