/*
 * Covers the report request flow under svc/Reports. Single and multi-record requests are created
 * and listed with counts. Availability is checked, CSV files are downloaded by the owner or an sa
 * user, and per-user and overall statistics are read. Downloads of another user's request fail,
 * and unknown ids give 404. For single records, a file whose report rows were removed is rebuilt
 * when downloaded.
 */
using System.Net;
using Microsoft.EntityFrameworkCore;
using Xunit;
using static SignalBroker.Tests.AppFixture;

namespace SignalBroker.Tests;

[Collection("app")]
public class ReportRequestsTests(AppFixture app)
{
    /// <summary>
    /// Wraps the record or records in a full request with fixed verification limits, confidence
    /// bounds and date window. The window's end is later read back as the call record's DateEnd.
    /// </summary>
    static StringContent Request(object single, params object[] multi) => Json(new
    {
        singleRecordRequest = single, multiRecordRequests = multi, maxNoToBeVerified = 10, maxNoToBeVerifiedForRepeat = 2,
        minConfidence = 0.5, maxConfidence = 0.9, startDate = "2026-12-01", endDate = "2026-12-10"
    });

    [Fact]
    public async Task A_multi_record_request_is_run_listed_counted_and_its_named_file_downloaded()
    {
        var user = await app.ClientAs("user");
        var sa = await app.ClientAs("sa");
        // Of the three numbers, the empty one is still counted as a request but yields no row in
        // the downloaded file.
        var created = await user.PostAsync("svc/Reports/create-report", Request(null, new { phoneNumber = "+6281111" }, new { phoneNumber = "0222222" }, new { phoneNumber = "" }));
        Assert.Equal(HttpStatusCode.OK, created.StatusCode);
        // The creation reply is the task id, which leads every data line of the downloaded file.
        var taskID = (int)await Read(created);

        var page = await Read(await user.PostAsync("svc/Reports/requests/paging", Json(new { pageNo = 0, pageSize = 5 })));
        var listed = page["innerReports"].Single();
        // The fresh user owns just this one request, and it lists 3 numbers with 3 statuses.
        Assert.Equal((1, 3, 3), ((int)page["availableRecords"], (int)listed["requestCount"], (int)listed["noOfRequestsStatus"]));
        var id = (int)listed["id"];
        // An sa user sees other users' requests in the listing.
        Assert.Contains((await Read(await sa.PostAsync("svc/Reports/requests/paging", Json(new { pageNo = 0, pageSize = 100 }))))["innerReports"], r => (int)r["id"] == id);

        var status = await Read(await user.PostAsync("svc/Reports/check-availability", Json(new { requestID = id })));
        Assert.True((bool)status["allAvailableForDownload"]);
        var lines = (await (await user.PostAsync($"svc/Reports/download/{id}", Json(new { }))).Content.ReadAsStringAsync()).Trim().Split('\n');
        var other = await app.ClientAs("user");
        // Another plain user cannot download the request (500), but sa can.
        Assert.Equal(HttpStatusCode.InternalServerError, (await other.PostAsync($"svc/Reports/download/{id}", Json(new { }))).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await sa.PostAsync($"svc/Reports/download/{id}", Json(new { }))).StatusCode);
        // The header line is skipped. The phone number sits in the third column, in request order,
        // and the blank number has no line.
        Assert.Equal(new[] { "+6281111", "0222222" }, lines.Skip(1).Select(l => l.Split(',')[2]));
        Assert.All(lines.Skip(1), l => Assert.StartsWith(taskID + ",", l));
        Assert.Equal(HttpStatusCode.NotFound, (await user.PostAsync("svc/Reports/check-availability", Json(new { requestID = id + 1000 }))).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await user.PostAsync($"svc/Reports/download/{id + 1000}", Json(new { }))).StatusCode);

        var stats = await Read(await user.GetAsync("svc/Reports/request-statistics"));
        // For this user: one done request, three signals, two numbers with a confirmed area code
        // and one (the blank) without. The *_all counters are not given to this user.
        Assert.Equal((1, 1, 0, 3, 2, 1, 0), ((int)stats["total_requests"], (int)stats["done"], (int)stats["queued"],
            (int)stats["signalsToBeVerified"], (int)stats["noConfirmedAreacode"], (int)stats["noUnconfirmedAreacode"], (int)stats["total_requests_all"]));
        var saStats = await Read(await sa.GetAsync("svc/Reports/request-statistics"));
        // For sa, the totals over all users are what get filled.
        Assert.True((int)saStats["total_requests"] == 0 && (int)saStats["done_all"] >= 1 && (int)saStats["noUnconfirmedAreacode_all"] >= 1);
    }

    [Fact]
    public async Task A_single_record_request_gives_the_call_record_and_its_file_made_on_demand_for_other_signals()
    {
        var user = await app.ClientAs("engineer");
        // A random number keeps this test's log entries and call records apart from other runs.
        var phone = "08" + Random.Shared.Next(10_000_000, 99_999_999);
        var taskID = (int)await Read(await user.PostAsync("svc/Reports/create-report", Request(new { phoneNumber = phone })));
        var other = (int)await Read(await user.PostAsync("svc/Reports/create-report", Request(new { phoneNumber = phone + "9" })));

        var call = await Read(await user.PostAsync("svc/Reports/single-call", Json(new { phoneNumber = phone, dateRange = new { start = "2026-11-30", end = "2026-12-31" } })));
        // The call record names its task and has DateEnd set from the request's end date.
        Assert.Equal((taskID, "2026-12-10T00:00:00"), ((int)call["TaskID"], ((DateTime)call["DateEnd"]).ToString("s")));
        var signalID = (long)call["ID"];
        // Fetching the record writes exactly one log entry whose message ends with the number.
        Assert.Equal(1, await app.Db(db => db.Database.SqlQuery<int>($"select count(*) as \"Value\" from report_log_entries where message like {"% retrieved data for " + phone}").SingleAsync()));
        // A range starting after the request's start date finds nothing and gives the plain-text
        // 404.
        var missed = await user.PostAsync("svc/Reports/single-call", Json(new { phoneNumber = phone, dateRange = new { start = "2026-12-02", end = "2026-12-31" } }));
        Assert.Equal((HttpStatusCode.NotFound, "No Records found!"), (missed.StatusCode, await missed.Content.ReadAsStringAsync()));

        async Task<bool> Available(int requestID, long signalID) =>
            (bool)(await Read(await user.PostAsync("svc/Reports/check-availability/single", Json(new { requestID, signalID }))))["allAvailableForDownload"];
        var otherSignal = (long)(await Read(await user.PostAsync("svc/Reports/single-call", Json(new { phoneNumber = phone + "9", dateRange = new { start = "2026-11-30", end = "2026-12-31" } }))))["ID"];
        // Removing the second task's report rows makes its file unavailable until a download
        // rebuilds it.
        await app.Db(db => db.Database.ExecuteSqlAsync($"delete from reports where task_id = {other}"));
        Assert.True(await Available(taskID, signalID));
        Assert.False(await Available(other, otherSignal));
        Assert.Equal(HttpStatusCode.NotFound, (await user.PostAsync("svc/Reports/check-availability/single", Json(new { requestID = other + 1000, signalID }))).StatusCode);

        var file = await (await user.PostAsync($"svc/Reports/download/single/{other}", Json(new { signalID = otherSignal }))).Content.ReadAsStringAsync();
        // The rebuilt file's first data line starts with the task id, the signal id and the
        // number.
        Assert.StartsWith($"{other},{otherSignal},{phone}9,", file.Split('\n')[1]);
        Assert.True(await Available(other, otherSignal));
        // A different engineer cannot download the file.
        Assert.Equal(HttpStatusCode.InternalServerError, (await (await app.ClientAs("engineer")).PostAsync($"svc/Reports/download/single/{other}", Json(new { signalID = otherSignal }))).StatusCode);
        // A signal of another request is no record of this one.
        Assert.Equal(HttpStatusCode.InternalServerError, (await user.PostAsync($"svc/Reports/download/single/{other}", Json(new { signalID }))).StatusCode);
        // A blank single number is refused with 500.
        Assert.Equal(HttpStatusCode.InternalServerError, (await user.PostAsync("svc/Reports/create-report", Request(new { phoneNumber = " " }))).StatusCode);
    }
}
