/*
 * Integration tests that drive the report and dashboard endpoints over HTTP against the shared
 * AppFixture app and database, and check the JSON, status codes and xlsx files that come back.
 * Most tests call Seed with a month start, which writes one kiosk under a fresh code with its
 * branch, printer, prints, verifications, refills and downtimes in that month and the next. Each
 * returned list is then narrowed to that kiosk with Of, so rows left by other tests in the same
 * database do not change the counts. Read, Json and ClientAs come in through the static using of
 * AppFixture.
 */
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Newtonsoft.Json.Linq;
using SignalBroker.Models;
using Xunit;
using static SignalBroker.Tests.AppFixture;

namespace SignalBroker.Tests;

/// <summary>
/// xUnit runs the tests of one collection one after another on a shared AppFixture, so two of these
/// tests never write the database at once; rows from earlier tests still remain, which is why
/// assertions filter by kiosk code or use at-least bounds.
/// </summary>
[Collection("app")]
public class ReportsTests(AppFixture app)
{
    /// <summary>
    /// One kiosk with its branch and printer; in month m1 two prints of one blank and a deleted
    /// print, a verification, a paper and a toner refill, an open tamper and a closed downtime; in
    /// the month after, one print, one verification and an open maintenance downtime.
    /// </summary>
    async Task<(string code, USER user, DateTime m1)> Seed(DateTime m1)
    {
        // 'R' plus the first six hex digits of a new Guid, so every call gets its own kiosk code.
        // Every other seeded key is built from it (branch 'B'+code, client 'C'+code, blanks 'A',
        // 'X' and 'Z'+code), which keeps two seeds in one test apart.
        var code = "R" + Guid.NewGuid().ToString("N")[..6];
        // This user's user_id is written as created_by on the paper and toner refills, so the
        // reports that show a refill's pic can be compared with its username.
        var user = await app.AddUser($"{code}@kiosk.example", "secret", "admin");
        // The key is read from the running app's AppSettings and trimmed, so the cipher text
        // seeded here is made with the key the app is configured with; the decrypted name checked
        // in get_report_master depends on this.
        var key = app.Services.GetRequiredService<IOptions<AppSettings>>().Value.HasKey.Trim();
        // The plaintext is a JSON object with nik and nama, and nama ends with the kiosk code, so
        // each seed's decrypted name is its own.
        var cipher = Encrypt($"{{\"nik\":\"3201\",\"nama\":\"SITI AMINAH {code}\"}}", key);
        await app.Db(async db =>
        {
            // m2 is the month after m1; its rows let the tests check per-month grouping and that a
            // range ending in m1 leaves them out.
            var m2 = m1.AddMonths(1);
            // branch_type 3 is the type the dashboard's branch count and newest-branch date are
            // checked against, and the Verifications paging reports it as office_type '3'.
            db.BRANCHes.Add(new BRANCH { branch_id = "B" + code, branch_type = 3, branch_name = "Kantah " + code, created_at = m1 });
            db.KIOSKs.Add(new KIOSK { kd_kiosk = code, client_id = "C" + code, branch_id = "B" + code, province = "Jawa Barat", location = "Bandung " + code, address = "Jl. Asia " + code, latitude = "-6.9", longitude = "107.6", status = 1, created_at = m1 });
            // These levels (40 sheets, black toner 80) come back unchanged from the paper, toner
            // and printer reports.
            db.PRINTERs.Add(new PRINTER { kd_kiosk = code, papers_qty = 40, toner_black = 80, toner_cyan = 70, toner_magenta = 60, toner_yellow = 50, sn_black = "SN" + code, created_at = m1 });
            // Four prints: blank 'A'+code twice in m1, an hour apart, so one blank has two rows
            // and a distinct-blank count differs from a row count; a deleted print of 'X'+code in
            // m1; and 'Z'+code in m2. The transaction id appends the hour, which keeps the two 'A'
            // ids different.
            foreach (var (blank, at, deleted) in new[] { ("A" + code, m1, false), ("A" + code, m1.AddHours(1), false), ("X" + code, m1, true), ("Z" + code, m2, false) })
                db.PRINTs.Add(new PRINT { transaction_id = "T" + blank + at.Hour, kd_kiosk = code, client_id = "C" + code, no_blangko = blank, no_certificate = "N" + blank, nama_pencetak = "BUDI", status_pencetak = "pemilik", sn_black = "SN" + code, cipher_text = cipher, created_at = at, is_deleted = deleted });
            // One verification per month; the id ends with the month number, which later
            // assertions use to tell the m1 row from the m2 row (suffix 7 for a July m1).
            foreach (var at in new[] { m1, m2 })
                db.VERIFICATIONs.Add(new VERIFICATION { transaction_id = "V" + code + at.Month, kd_kiosk = code, client_id = "C" + code, source = "KIOSK", pic = "siti", cipher_text = cipher, status = 1, created_at = at });
            // A refill of 100 sheets whose form codes run S1 to S100; the 's100' search below
            // finds it through the end code.
            db.PAPERs.Add(new PAPER { kd_kiosk = code, amount_added = 100, remaining_paper = 40, start_kd_blangko = "S1", end_kd_blangko = "S100", created_at = m1, created_by = user.user_id });
            // A black toner refill at 100 percent whose serial equals the printer's and the
            // prints' sn_black; DetailsToners is later asked for this refill by its id.
            db.TONERs.Add(new TONER { kd_kiosk = code, color = "Black", serial_number_toner = "SN" + code, serial_number_before = "OLD", remaining_toner = 0, toner_percentage = 100, created_at = m1, created_by = user.user_id });
            // An open 'Start' tamper and a 'Closed' paper jam in m1, and an open 'Maintenance'
            // printer error in m2. The id is the code without its leading 'R' plus the first
            // letter of the status (S, C or M), so the three ids differ.
            foreach (var (reason, status, at) in new[] { ("Tamper", "Start", m1), ("Paper Jam", "Closed", m1), ("Printer Error", "Maintenance", m2) })
                db.DOWNTIMEs.Add(new DOWNTIME { downtime_id = code[1..] + status[0], kd_kiosk = code, client_id = "C" + code, downtime_reason = reason, status = status, created_date = DateOnly.FromDateTime(at), start_time = at, created_at = at });
            // Returning the saved-row count gives the Db callback a Task<int> result; the count is
            // not used.
            return await db.SaveChangesAsync();
        });
        return (code, user, m1);
    }

    /// <summary>
    /// AES in the library's default CBC mode with PKCS7 padding, keyed by the UTF-8 bytes of the
    /// key, with an IV of sixteen zero bytes, returned as Base64. The key's byte length must be a
    /// valid AES size (16, 24 or 32), or setting Key throws.
    /// </summary>
    static string Encrypt(string text, string key)
    {
        using var aes = Aes.Create();
        aes.Key = Encoding.UTF8.GetBytes(key);
        aes.IV = new byte[16];
        var plain = Encoding.UTF8.GetBytes(text);
        return Convert.ToBase64String(aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length));
    }

    /// <summary>
    /// DataTables-style paging: first page of ten sorted by kd_kiosk ascending, an optional search,
    /// and draw 3, which the list endpoints echo back.
    /// </summary>
    static object Paging(string search = null) => new { searchValue = search, sortColumn = "kd_kiosk", sortDirection = "asc", start = 0, length = 10, draw = 3 };

    /// <summary>
    /// Both sides are written as compact JSON text and compared as strings, so property order and
    /// number form must match too; total_pages 2.0m writes as 2.0 and would fail against an integer
    /// 2.
    /// </summary>
    static void Same(object expected, JToken actual) => Assert.Equal(JToken.FromObject(expected).ToString(Newtonsoft.Json.Formatting.None), actual.ToString(Newtonsoft.Json.Formatting.None));

    /// <summary>
    /// Keeps only rows whose kd_kiosk equals the code exactly (ordinal, case-sensitive).
    /// </summary>
    static IEnumerable<JToken> Of(JToken rows, string code) => rows.Where(r => (string)r["kd_kiosk"] == code);

    [Fact]
    public async Task Error_log_splits_open_downtimes_and_counts_each_kiosk_month_on_its_own_row()
    {
        var (code, _, m1) = await Seed(new DateTime(2012, 3, 5));
        var client = await app.ClientAs("engineer");

        var log = await Read(await client.GetAsync("svc/Reports/ErrorLog"));
        Assert.Equal("Tamper", (string)Of(log["tampers"], code).Single()["downtime_reason"]);
        Assert.Equal("Jawa Barat", (string)Of(log["tampers"], code).Single()["province"]);
        Assert.Equal("Printer Error", (string)Of(log["notifications"], code).Single()["downtime_reason"]);
        // Month keys are 'yyyy-MM'. m1 holds the tamper and the closed paper jam, so a closed
        // downtime still counts: 2 for m1, 1 for m2.
        var months = Of(log["freq_error"], code).ToDictionary(r => (string)r["bulan"], r => (int)r["total"]);
        Assert.Equal(new Dictionary<string, int> { ["2012-03"] = 2, ["2012-04"] = 1 }, months);
    }

    [Fact]
    public async Task Totals_charts_and_per_kiosk_list_count_distinct_blanks_and_verifications()
    {
        var (code, _, _) = await Seed(new DateTime(2013, 5, 10));
        var client = await app.ClientAs("user");

        // Over m1 and m2 together: cetak 2 from blanks 'A' and 'Z', with the second 'A' row not
        // counted again and the deleted 'X' not counted; verif 2, one per month; total 4 equals
        // their sum.
        var total = await Read(await client.PostAsync("svc/Reports/TotalTransaction", Json(new { str1 = "Periode", start_date = "2013-05-01", end_date = "2013-06-30" })));
        Same(new { id = 1, total = 4, cetak = 2, verif = 2 }, total["tot_transaction"]);
        // 'Semua' sets no period, so rows of every test are counted and only a lower bound holds.
        var all = await Read(await client.PostAsync("svc/Reports/TotalTransaction", Json(new { str1 = "Semua" })));
        Assert.True((int)all["tot_transaction"]["cetak"] >= 2);

        var chart = await Read(await client.GetAsync("svc/Reports/ChartTransaction"));
        var rows = Of(chart["list_transaction"], code).OrderBy(r => (string)r["bulan"]).ToList();
        Assert.Equal(new[] { "2013-05", "2013-06" }, rows.Select(r => (string)r["bulan"]));
        Assert.Equal(new[] { 2, 1 }, rows.Select(r => (int)r["cetak"]));
        Assert.All(rows, r => Assert.Equal(2, (int)r["verif"]));

        // Limited to m1 and searched by code, the kiosk's row has cetak 1 (blank 'A' once), verif
        // 1 and total 2.
        var list = await Read(await client.PostAsync("svc/Reports/ListTransactionGetDataPaging", Json(new { start_date = "2013-05-01", end_date = "2013-05-31", paging = Paging(code) })));
        var row = Of(list["data"], code).Single();
        Assert.Equal((1, 1, 2), ((int)row["cetak"], (int)row["verif"], (int)row["total"]));
        Assert.Equal(3, (int)list["draw"]);
        // Only a start date: the end stays open.
        var from = await Read(await client.PostAsync("svc/Reports/ListTransactionGetDataPaging", Json(new { start_date = "2013-06-01", paging = Paging(code) })));
        // From m2 on, only blank 'Z' and the m2 verification fall in range, giving 1 and 1.
        row = Of(from["data"], code).Single();
        Assert.Equal((1, 1), ((int)row["cetak"], (int)row["verif"]));
    }

    [Fact]
    public async Task Print_and_verification_detail_lists_page_and_filter_by_kiosk_and_dates()
    {
        var (code, _, _) = await Seed(new DateTime(2014, 7, 1));
        var client = await app.ClientAs("admin");

        // str1 '1' with str3 filters by kiosk. Three prints match across both months, so page_size
        // 2 gives 2 pages and page 2 holds one row; the kiosks list opens with a 'Semua' entry.
        var prints = await Read(await client.PostAsync("svc/Reports/Prints", Json(new { str1 = "1", str3 = code, start_date = "2014-07-01", end_date = "2014-08-31", page_number = 2, page_size = 2 })));
        Same(new { total_pages = 2, current_page = 2, total_count = 3, page_size = 2 }, prints["paginationMetadata"]);
        Assert.Single(prints["prints"]);
        Assert.Equal("Semua", (string)prints["kiosks"][0]["value"]);
        // str1 '3' with str2 filters by branch; in m1 only the two 'A' rows come back and the
        // deleted 'X' print is absent.
        var branch = await Read(await client.PostAsync("svc/Reports/Prints", Json(new { str1 = "3", str2 = "B" + code, start_date = "2014-07-01", end_date = "2014-07-31", page_number = 1, page_size = 10 })));
        Assert.Equal(new[] { "A" + code, "A" + code }, branch["prints"].Select(p => (string)p["no_blangko"]));

        var q = $"start_date=2014-07-01&end_date=2014-07-31&paging.sortColumn=created_at&paging.sortDirection=asc&paging.start=0&paging.length=10";
        // The kiosk code is sent in lower case and still matches; recordsTotal counts the two 'A'
        // prints of m1, and subject_dn carries nama_pencetak.
        var cetak = await Read(await client.GetAsync($"svc/Reports/DetailCetakGetDataPaging?{q}&kdkiosk={code.ToLower()}"));
        Assert.Equal(2, (int)cetak["recordsTotal"]);
        Assert.Equal(new[] { "BUDI", "BUDI" }, cetak["data"].Select(r => (string)r["subject_dn"]));
        Assert.Equal("A" + code, (string)cetak["data"][0]["no_blangko"]);
        // An empty kdkiosk lifts the kiosk filter. The search 'na'+code matches the certificate
        // 'NA'+code of the two 'A' prints despite the case difference, so recordsFiltered is 2.
        var anyKiosk = await Read(await client.GetAsync($"svc/Reports/DetailCetakGetDataPaging?{q}&kdkiosk=&paging.searchValue=na{code}"));
        Assert.Equal(2, (int)anyKiosk["recordsFiltered"]);

        var verif = await Read(await client.GetAsync($"svc/Reports/DetailVerifGetDataPaging?{q}&kdkiosk={code.ToLower()}"));
        // Only the m1 verification lies in July, so req_number, which carries its transaction_id,
        // ends in 7.
        Assert.Equal("V" + code + "7", (string)verif["data"].Single()["req_number"]);
    }

    [Fact]
    public async Task Verification_reports_scope_engineers_to_their_kiosks_and_decrypt_names()
    {
        var (code, _, _) = await Seed(new DateTime(2015, 2, 3));
        var (other, _, _) = await Seed(new DateTime(2015, 2, 3));
        var engineer = await app.AddUser($"eng{code}@kiosk.example", "secret", "engineer");
        var client = await app.ClientAs("admin");
        // The engineer is linked to the first kiosk only; the scoped report below returns that
        // kiosk and not the other.
        await client.PostAsync("svc/Engineers/AddKiosk", Json(new { user_id = engineer.user_id, kd_kiosk = code }));

        var all = await Read(await client.PostAsync("svc/Reports/Verifications", Json(new { })));
        Assert.Equal("Jawa Barat", (string)Of(all, code).First()["province"]);

        // The search 'c'+code matches client_id 'C'+code regardless of case, so recordsFiltered
        // counts both of this kiosk's verifications while length 1 returns one row; draw 7 is
        // echoed.
        var paged = await Read(await client.PostAsync("svc/Reports/VerificationGetDataPaging", Json(new { searchValue = "c" + code, sortColumn = "client_id", sortDirection = "desc", start = 0, length = 1, draw = 7 })));
        Assert.Equal((7, 2, 1), ((int)paged["draw"], (int)paged["recordsFiltered"], paged["data"].Count()));
        Assert.Equal("3", (string)paged["data"][0]["office_type"]);

        // With the engineer's user_id and February only, just the linked kiosk's m1 verification
        // remains; created_at_formatted uses 'dd MMM yyyy HH:mm:ss'.
        var scoped = await Read(await client.PostAsync("svc/Reports/GetVerificationReport", Json(new { user_id = engineer.user_id, start_date = "2015-02-01", end_date = "2015-02-28", paging = Paging() })));
        Assert.Equal(new[] { code }, scoped["data"].Select(r => (string)r["kd_kiosk"]));
        Assert.Equal("03 Feb 2015 00:00:00", (string)scoped["data"][0]["created_at_formatted"]);
        // By kiosk and with no dates, both verifications of the other seed count.
        var kiosk = await Read(await client.PostAsync("svc/Reports/GetVerificationReport", Json(new { kd_kiosk = other, paging = Paging() })));
        Assert.Equal(2, (int)kiosk["recordsFiltered"]);

        // The March range picks the m2 verification and the search 'mar 2015' still leaves it;
        // decrypt_nama holds the name decrypted from the seeded cipher text.
        var master = await Read(await client.PostAsync("svc/Reports/get_report_master", Json(new { kd_kiosk = code, start_date = "2015-03-01", end_date = "2015-03-31", searchValue = "mar 2015", start = 0, length = 10 })));
        var row = master["data"].Single();
        Assert.Contains("SITI AMINAH", (string)row["decrypt_nama"]);
        Assert.Equal(code, (string)master["kiosk"]["kd_kiosk"]);
        // An unknown kiosk code is answered 404.
        var none = await client.PostAsync("svc/Reports/get_report_master", Json(new { kd_kiosk = "NOKIOSK" }));
        Assert.Equal(HttpStatusCode.NotFound, none.StatusCode);
    }

    [Fact]
    public async Task Paper_and_toner_reports_list_levels_refills_and_prints_of_a_cartridge()
    {
        var (code, user, _) = await Seed(new DateTime(2016, 9, 9));
        var client = await app.ClientAs("sa");
        var dt = "getAllData=true&sortColumn=kd_kiosk&sortDirection=asc&draw=1";

        var papers = await Read(await client.GetAsync("svc/Reports/Papers"));
        Assert.Equal(40, (int)Of(papers["printers"], code).Single()["papers_qty"]);
        var refill = Of(papers["change_papers"], code).Single();
        // pic is the username of the refill's created_by user, and the refill date is m1 at
        // midnight in the 'dd MMM yyyy HH:mm:ss' form.
        Assert.Equal((user.username, "09 Sep 2016 00:00:00"), ((string)refill["pic"], (string)refill["created_at_formatted"]));
        Assert.Equal(40, (int)Of((await Read(await client.GetAsync($"svc/Reports/RptSisaKertasDataPaging?{dt}")))["data"], code).Single()["papers_qty"]);
        Assert.Equal(100, (int)Of((await Read(await client.GetAsync($"svc/Reports/RptAddPaperDataPaging?{dt}")))["data"], code).Single()["amount_added"]);
        // A single refill leaves the form codes empty; a search passes over it.
        (await client.PostAsync("svc/Kiosks/RefillPaperSingle", Json(new { kd_kiosk = code, start_number = "D" + code, created_by = user.user_id }))).EnsureSuccessStatusCode();
        // The search 's100' matches the seeded refill's end code S100 regardless of case, and
        // Single confirms one match for this kiosk.
        var found = await Read(await client.GetAsync($"svc/Reports/RptAddPaperDataPaging?{dt}&searchValue=s100"));
        Assert.Equal(100, (int)Of(found["data"], code).Single()["amount_added"]);

        var toners = await Read(await client.GetAsync("svc/Reports/Toners"));
        var toner = Of(toners["refill_toners"], code).Single();
        Assert.Equal("09 Sep 2016 00:00:00", (string)toner["created_at_formatted"]);
        Assert.Equal(80, (int)Of((await Read(await client.GetAsync($"svc/Reports/RptSisaTonerDataPaging?{dt}")))["data"], code).Single()["toner_black"]);
        Assert.Equal("SN" + code, (string)Of((await Read(await client.GetAsync($"svc/Reports/RptRefillTonerDataPaging?{dt}")))["data"], code).Single()["serial_number_toner"]);

        // Prints of the cartridge are looked up by the refill id taken from the Toners list; this
        // seed gives three rows.
        var printed = await Read(await client.GetAsync($"svc/Reports/DetailsToners/{(int)toner["id"]}"));
        Assert.Equal(3, printed.Count());
    }

    [Fact]
    public async Task Refill_and_verification_lists_sort_the_formatted_date_by_its_time()
    {
        var (code, user, m1) = await Seed(new DateTime(2020, 1, 2));
        // Twenty days before m1 falls in the previous month, so text order and time order of the
        // formatted dates disagree.
        var before = m1.AddDays(-20);
        await app.Db(db =>
        {
            db.PAPERs.Add(new PAPER { kd_kiosk = code, amount_added = 50, remaining_paper = 10, created_at = before, created_by = user.user_id });
            db.TONERs.Add(new TONER { kd_kiosk = code, color = "Cyan", serial_number_toner = "SC" + code, toner_percentage = 90, created_at = before, created_by = user.user_id });
            return db.SaveChangesAsync();
        });
        var client = await app.ClientAs("admin");
        var sort = "getAllData=true&sortColumn=created_at_formatted&sortDirection=asc";

        // As text, the day '02' sorts before '13'; the expected order is by time, the earlier
        // refill first, for both the paper and the toner refills of this kiosk.
        var dates = new[] { "13 Dec 2019 00:00:00", "02 Jan 2020 00:00:00" };
        Assert.Equal(dates, Of((await Read(await client.GetAsync($"svc/Reports/RptAddPaperDataPaging?{sort}")))["data"], code).Select(r => (string)r["created_at_formatted"]));
        Assert.Equal(dates, Of((await Read(await client.GetAsync($"svc/Reports/RptRefillTonerDataPaging?{sort}")))["data"], code).Select(r => (string)r["created_at_formatted"]));
        // The master report for this kiosk holds the m1 and m2 verifications, again ordered by
        // time.
        var master = await Read(await client.PostAsync("svc/Reports/get_report_master", Json(new { kd_kiosk = code, sortColumn = "created_at_formatted", sortDirection = "asc", getAllData = true })));
        Assert.Equal(new[] { "02 Jan 2020 00:00:00", "02 Feb 2020 00:00:00" }, master["data"].Select(r => (string)r["created_at_formatted"]));
    }

    [Fact]
    public async Task Dashboard_marks_kiosks_counts_statuses_and_charts_months()
    {
        var (code, _, _) = await Seed(new DateTime(2017, 11, 20));
        var client = await app.ClientAs("user");

        var map = await Read(await client.GetAsync("svc/Dashboard"));
        // The map lists this kiosk as Active and once per open downtime status; the Closed status
        // does not appear, and downtimes has two entries for the kiosk out of the three seeded.
        Assert.Equal(new[] { "Active", "Maintenance", "Start" }, Of(map["kiosks"], code).Select(m => (string)m["status"]).Order());
        Assert.Equal(2, Of(map["downtimes"], code).Count());

        // tanggal_tiket_dari and tanggal_tiket_sampai cover m2 only, where the kiosk's one
        // downtime is the Maintenance one.
        var data = await Read(await client.GetAsync("svc/Dashboard/GetDataDashboard?tanggal_tiket_dari=2017-12-01&tanggal_tiket_sampai=2017-12-31"));
        Assert.Equal("Maintenance", (string)Of(data["data_chart_kiosks"], code).Single()["status"]);
        Assert.True((int)data["detail_kiosk"][1]["total"] >= 1);
        // The m1 month row is still present and counts one print (blank 'A' once, the deleted 'X'
        // out) and one verification.
        var month = data["trans_cetak_verif_group"].Single(r => (string)r["bulan"] == "2017-11");
        Assert.Equal((1, 1), ((int)month["total_cetak"], (int)month["total_verif"]));
        Assert.True((int)data["total_kantah"] >= 1);
        // A newer branch of another type is not the newest of the type 3 branches counted beside it.
        await app.Db(db => { db.BRANCHes.Add(new BRANCH { branch_id = "P" + code, branch_type = 1, branch_name = "Pusat " + code, created_at = DateTime.Now.AddYears(50) }); return db.SaveChangesAsync(); });
        // The expected value is computed over type 3 branches straight from the database;
        // created_at is nullable, hence Value below.
        var newest = await app.Db(db => Task.FromResult(db.BRANCHes.Where(b => b.branch_type == 3).Max(b => b.created_at)));
        data = await Read(await client.GetAsync("svc/Dashboard/GetDataDashboard"));
        // Compared in 'dd MMM yyyy' form, so only the day matters.
        Assert.Equal(newest.Value.ToString("dd MMM yyyy"), (string)data["tgl_akhir_dibuat_kantah"]);
    }

    [Fact]
    public async Task Reports_refuse_other_roles_and_answer_400_on_a_broken_table_request()
    {
        // The verifikator role gets 403 from both the reports and the dashboard.
        var verifikator = await app.ClientAs("verifikator");
        Assert.Equal(HttpStatusCode.Forbidden, (await verifikator.GetAsync("svc/Reports/Papers")).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await verifikator.GetAsync("svc/Dashboard")).StatusCode);

        var client = await app.ClientAs("admin");
        // This toner refill table request, carrying only a pic sort, is answered 400.
        var broken = await client.GetAsync("svc/Reports/RptRefillTonerDataPaging?sortColumn=pic");
        Assert.Equal(HttpStatusCode.BadRequest, broken.StatusCode);
    }

    [Fact]
    public async Task Kiosk_reports_page_each_list_and_follow_a_blank_and_a_kiosk_timeline()
    {
        var (code, user, _) = await Seed(new DateTime(2018, 4, 2));
        var client = await app.ClientAs("admin");
        var period = "start_date=2018-04-01&end_date=2018-04-30";

        // key filters by kiosk code. Over m1 and m2 the kiosk has two verifications, and page 1 of
        // size 1 holds the m2 one (suffix 5), so the newest comes first; code '00' marks success.
        var verif = await Read(await client.PostAsync("svc/Reports/verification", Json(new { start_date = "2018-04-01", end_date = "2018-05-31", key = code, page = 1, page_size = 1 })));
        Assert.Equal("00", (string)verif["code"]);
        Assert.Equal("V" + code + "5", (string)verif["data"].Single()["transaction_id"]);
        Same(new { total_pages = 2.0m, total_items = 2, current_page = 1, page_size = 1 }, verif["metadata"]);

        var printer = await Read(await client.PostAsync("svc/Reports/printer", Json(new { start_date = "2018-04-01", end_date = "2018-04-30", key = code })));
        Assert.Equal(40, (int)printer["data"].Single()["papers_qty"]);
        var paper = await Read(await client.GetAsync($"svc/Reports/paper?{period}&key={code}"));
        Assert.Equal(user.username, (string)paper["data"].Single()["pic"]);
        var toner = await Read(await client.GetAsync($"svc/Reports/toner?{period}&key={code}"));
        // The refill's toner_percentage of 100 comes back with a percent sign.
        Assert.Equal("100%", (string)toner["data"].Single()["toner_life_span_status"]);

        // transaction_type 'print' keeps only print rows, three for this kiosk over the two
        // months.
        var prints = await Read(await client.PostAsync("svc/Reports/transaction", Json(new { start_date = "2018-04-01", end_date = "2018-05-31", key = code, transaction_type = "print", page = 1 })));
        Assert.Equal(3, (int)prints["metadata"]["total_items"]);
        Assert.All(prints["data"], r => Assert.Equal("PRINT", (string)r["transaction_type"]));

        // A GET to printer with no_blangko and no_certificate follows one blank: the two rows of
        // 'A'+code.
        var blank = await Read(await client.GetAsync($"svc/Reports/printer?no_blangko=A{code}&no_certificate=NA{code}"));
        Assert.Equal(2, (int)blank["metadata"]["total_items"]);
        // The kiosk's two verifications come back in time order, m1 (suffix 4) then m2 (suffix 5),
        // although verification rows carry no blank number.
        var verified = await Read(await client.GetAsync($"svc/Reports/verifikasi?no_blangko=A{code}"));
        Assert.Equal(new[] { "V" + code + "4", "V" + code + "5" }, verified["data"].Select(r => (string)r["transaction_id"]));

        // The timeline checks run against the current date, so this seed is placed on the first
        // day of the current month.
        var month = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
        var (now, _, _) = await Seed(month);
        // The timeline route takes the kiosk's numeric id, not its code.
        var kiosk = await app.Db(db => Task.FromResult(db.KIOSKs.Single(k => k.kd_kiosk == now).id));
        // Without a start date reference the timeline runs from six months back through now.
        await app.Db(db => { db.VERIFICATIONs.AddRange(new VERIFICATION { kd_kiosk = now, client_id = "C" + now, created_at = DateTime.Now }, new VERIFICATION { kd_kiosk = now, client_id = "C" + now, created_at = month.AddMonths(-4) }); return db.SaveChangesAsync(); });
        var today = await Read(await client.PostAsync($"svc/Reports/verification/{kiosk}", null));
        // The verification added at DateTime.Now shows as a 'Verification' row, and the one four
        // months back is the earliest row returned.
        Assert.Contains(today["data"], r => (string)r["transaction_type"] == "Verification" && (DateTime)r["transaction_date"] > DateTime.Today);
        Assert.Equal(month.AddMonths(-4), (DateTime)today["data"][0]["transaction_date"]);
        // A separate context writes the ANNUAL_KIOSK_START_DATE reference three months back; the
        // row is not removed here.
        using (var db = new PostgreDbContext())
        {
            db.REFERENCES.Add(new REFERENCE { code_group = "ANNUAL_KIOSK_START_DATE", value = month.AddMonths(-3).ToString("yyyy-MM-dd"), created_date = DateTime.Now });
            db.SaveChanges();
        }
        var timeline = await Read(await client.PostAsync($"svc/Reports/verification/{kiosk}", null));
        // With that start date the four-months-back verification no longer leads; the first row is
        // the seed's paper refill, and the types seen are the four listed.
        Assert.Equal("Add Paper", (string)timeline["data"][0]["transaction_type"]);
        Assert.Equal(new[] { "Add Paper", "Print", "Refill Toner", "Verification" }, timeline["data"].Select(r => (string)r["transaction_type"]).Distinct().Order());
    }

    [Fact]
    public async Task Kiosk_report_downloads_write_the_periods_rows_to_xlsx_and_record_the_download()
    {
        var (code, _, _) = await Seed(new DateTime(2019, 6, 3));
        var email = $"dl{code}@kiosk.example";
        await app.AddUser(email, "secret", "user");
        // The client logs in as the new user, so the download records carry that user's name and
        // role.
        var client = app.CreateClient();
        var login = await Read(await client.PostAsync("api/Auth/login", Json(new { email, password = "secret" })));
        client.DefaultRequestHeaders.Authorization = new("Bearer", (string)login["token"]);
        var body = new { start_date = "2019-06-01", end_date = "2019-06-30", key = code, roles = "user", email };
        // A verification without a pic is listed with an empty user.
        await app.Db(db => { db.VERIFICATIONs.Add(new VERIFICATION { kd_kiosk = code, client_id = "C" + code, created_at = new DateTime(2019, 6, 4) }); return db.SaveChangesAsync(); });

        // The verification sheet holds this kiosk's code and the decrypted name in title case.
        var verif = await Sheet(await client.GetAsync("svc/Reports/verification/download?start_date=2019-06-01&end_date=2019-06-30"));
        Assert.Contains(code, verif);
        Assert.Contains("Siti", verif);
        // Each sheet is checked for one seeded value: paper level 40, refill amount 100 and the
        // toner serial.
        Assert.Contains("40", await Sheet(await client.PostAsync("svc/Reports/download/printer", Json(body))));
        Assert.Contains("100", await Sheet(await client.PostAsync("svc/Reports/download/paper", Json(body))));
        Assert.Contains("SN" + code, await Sheet(await client.PostAsync("svc/Reports/download/toner", Json(body))));

        // A range whose start is after its end finds nothing and is answered with code 99 and a
        // message instead of a file.
        var none = await Read(await client.PostAsync("svc/Reports/download/paper", Json(new { start_date = "2019-06-30", end_date = "2019-06-01" })));
        Assert.Equal(("99", "Data Report Not Found"), ((string)none["code"], (string)none["message"]));
        using var db = new PostgreDbContext();
        // Four download records exist for this user, one per sheet above, so the empty paper
        // request added none; username equals the part of the email before '@'.
        Assert.Equal(4, db.DOWNLOAD_DETAILs.Count(d => d.username == $"dl{code}" && d.role == "user"));
    }

    /// <summary>The texts of the cells of a downloaded xlsx.</summary>
    static async Task<List<string>> Sheet(HttpResponseMessage response)
    {
        // The whole body is read into memory and the used cells of the first worksheet are turned
        // into text, so assertions search cell texts, not positions.
        using var book = new ClosedXML.Excel.XLWorkbook(new MemoryStream(await response.Content.ReadAsByteArrayAsync()));
        return book.Worksheet(1).CellsUsed().Select(c => c.GetString()).ToList();
    }
}
