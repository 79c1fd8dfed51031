/*
 * Drives one kiosk activity through the HTTP API from opening to close and checks what each step
 * records. An admin client creates the kiosk, and an unauthenticated client then opens, advances
 * and closes the session, so these routes must keep working without a token. Refusals are judged
 * by the code and message in the body. A closed session must leave the open list but stay in the
 * full list and remain reachable by numeric id and by transaction id.
 */
using System.Net;
using Xunit;
using static SignalBroker.Tests.AppFixture;

namespace SignalBroker.Tests;

[Collection("app")]
public class ActivitiesTests(AppFixture app)
{
    [Fact]
    public async Task A_kiosk_session_opens_takes_steps_and_closes_without_a_login()
    {
        // Eight hex characters from a new GUID give each run its own kiosk code, so rows left by
        // earlier tests in the shared app collection do not collide.
        var kd = "AK" + Guid.NewGuid().ToString("N")[..8].ToUpper();
        await (await app.ClientAs("admin")).PostAsync("svc/Kiosks", Json(new { kd_kiosk = kd }));
        var client = app.CreateClient();

        var unknown = await Read(await client.PostAsync("svc/Activities/New", Json(new { client_id = "C1", kd_kiosk = "NOKIOSK" })));
        Assert.Equal((404, "Kiosk notfound"), ((int)unknown["code"], (string)unknown["message"]));
        var opened = await Read(await client.PostAsync("svc/Activities/New", Json(new { client_id = "C1", kd_kiosk = kd })));
        Assert.Equal((201, "Create Activities success"), ((int)opened["code"], (string)opened["message"]));
        var tid = (string)opened["transaction_id"];

        var step = new { transaction_id = tid, kd_kiosk = kd, status_activity = "Print", module = "Printer", remark = "printing" };
        var acted = await Read(await client.PostAsync("svc/Activities/Action", Json(step)));
        Assert.Equal((201, tid), ((int)acted["code"], (string)acted["transaction_id"]));
        Assert.Contains(tid, (await Read(await client.GetAsync("svc/Activities/Open"))).Select(a => (string)a["transaction_id"]));

        // The with expression copies the anonymous step and changes only status and remark, so
        // Close receives the same transaction and kiosk.
        var closed = await Read(await client.PostAsync("svc/Activities/Close", Json(step with { status_activity = "Done", remark = "finished" })));
        Assert.Equal((201, "Close Activities success"), ((int)closed["code"], (string)closed["message"]));
        foreach (var route in new[] { "Action", "Close" })
        {
            // Once the session is closed, both a further step and a second close are refused as
            // not found.
            var refused = await Read(await client.PostAsync("svc/Activities/" + route, Json(step)));
            Assert.Equal((404, "Activities notfound"), ((int)refused["code"], (string)refused["message"]));
        }

        var details = await Read(await client.GetAsync($"svc/Activities/Details/{tid}"));
        Assert.Equal((3, "Closed"), ((int)details["activity"]["status"], (string)details["activity"]["status_activity"]));
        // Opening logs a Start entry under the reader module, and the single Done close adds both
        // a Printer:Done entry and a closing entry, four entries in all.
        Assert.Equal(new[] { "E-KTP Reader:Start", "Printer:Print", "Printer:Done", "Printer:Closed" },
            details["dt_activities"].Select(d => (string)d["module"] + ":" + (string)d["status"]));
        Assert.DoesNotContain(tid, (await Read(await client.GetAsync("svc/Activities/Open"))).Select(a => (string)a["transaction_id"]));
        Assert.Contains(tid, (await Read(await client.GetAsync("svc/Activities"))).Select(a => (string)a["transaction_id"]));
        Assert.Equal(tid, (string)(await Read(await client.GetAsync($"svc/Activities/{(int)details["activity"]["id"]}")))["transaction_id"]);
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync("svc/Activities/999999")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync("svc/Activities/Details/NOPE")).StatusCode);
    }
}
