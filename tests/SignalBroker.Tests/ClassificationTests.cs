/*
 * Exercises the classification report end to end: three downtimes are seeded across two contexts,
 * then DataTables-style bodies are posted as different roles to check paging, the projected record
 * fields, role scoping, search, filters, month ranges and the error answers. Operator signs in a
 * client and rewrites that user's CXTID, which decides the context the report works in. Every role
 * client must exist before the rows that carry its user id are built. A random tag keeps this
 * run's context ids apart from rows already in the shared database.
 */
using System.Net;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json.Linq;
using Xunit;
using static SignalBroker.Models.Entity;
using static SignalBroker.Tests.AppFixture;

namespace SignalBroker.Tests;

[Collection("app")]
public class ClassificationTests(AppFixture app)
{
    /// <summary>
    /// Signs in as the role, then sets the CXTID of only that user's row with a bulk update;
    /// passing null leaves the user without a context, which the Unauthorized check at the end
    /// relies on.
    /// </summary>
    async Task<(HttpClient client, string user_id)> Operator(string role, string cxtid)
    {
        var client = await app.ClientAs(role);
        var user_id = UserId(client);
        await app.Db(db => db.USERs.Where(u => u.user_id == user_id).ExecuteUpdateAsync(s => s.SetProperty(u => u.CXTID, cxtid)));
        return (client, user_id);
    }

    [Fact]
    public async Task The_classification_report_pages_searches_filters_and_scopes_by_role()
    {
        // Six hex characters of a fresh GUID, appended to both context ids so contexts and users
        // of other runs never match this test's rows.
        var tag = Guid.NewGuid().ToString("N")[..6];
        var (admin, _) = await Operator("admin", "CXA" + tag);
        var (user, userId) = await Operator("user", "CXB" + tag);
        // The engineer shares context A with the admin but reaches rows only through the USER_LOC
        // of context A's location, built below.
        var (engineer, engineerId) = await Operator("engineer", "CXA" + tag);
        var (noContext, _) = await Operator("admin", null);

        var hardware = new PARETO { NAME = "Hardware" };
        var network = new PARETO { NAME = "Network" };
        // Context A's location links the engineer through USER_LOC; context B's location has no
        // users, so d2 and d3 stay outside the engineer's scope.
        var cxtA = new CXT { CONTEXT_ID = "CXA" + tag, NAME = "Context A", LOC = new LOC { NAME = "Jakarta", USER_LOCs = [new USER_LOC { USER_ID = engineerId }], LOCATION_MONTHS = [new LOCATION_MONTH()] } };
        var cxtB = new CXT { CONTEXT_ID = "CXB" + tag, NAME = "Context B", LOC = new LOC { NAME = "Surabaya" } };
        // d1 fills every navigation the report projects (reason, problem area, root cause,
        // comments) so each record field can be checked; d2 and d3 leave them empty.
        var d1 = new Downtime { START_DATE = new DateTime(2026, 1, 10), USER_ID = userId, PARETO = hardware, REASON_1 = new REASON { NAME = "Paper jam" }, PROBLEM_AREA = new PROBLEM_AREA { NAME = "Printer" },
            DTC = new DTC { NAME = "Distribution A", CXT = cxtA }, PROCKEY = new PROCKEY { PROBLEM_ROOT_CAUSE = "Worn roller" }, PROB_COMMENT = "jam", SOLUT_COMMENT = "cleaned" };
        // d2 belongs to another user id, so the user role sees only d1 and d3; d3 reuses d2's DTC
        // and therefore sits in context B too.
        var d2 = new Downtime { START_DATE = new DateTime(2026, 2, 5), USER_ID = "someone", PARETO = network, DTC = new DTC { NAME = "Distribution B", CXT = cxtB } };
        var d3 = new Downtime { START_DATE = new DateTime(2025, 12, 20), USER_ID = userId, PARETO = network, DTC = d2.DTC };
        // The rows are saved before any request, so the ID_DTIME keys that EF fills in on save can
        // be used in the expected arrays.
        using (var db = new Db())
        {
            db.AddRange(d1, d2, d3);
            await db.SaveChangesAsync();
        }

        // Column 0 is the start date, which the byDate order sorts ascending; the three searchable
        // columns give the search its text, number and date targets.
        var columns = new[] { new { data = "START_DATE.Value", searchable = true }, new { data = "PARETO.NAME", searchable = true }, new { data = "ID_DTIME", searchable = true } };
        var byDate = new[] { new { column = 0, dir = "asc" } };
        // Asserts the status expected for each case and still parses the body, so the error
        // answers can be read too.
        async Task<JToken> Browse(HttpClient client, object body, HttpStatusCode status = HttpStatusCode.OK)
        {
            var response = await client.PostAsync("svc/Downtimes/BrowseClassification", Json(body));
            Assert.Equal(status, response.StatusCode);
            return await Read(response);
        }
        // Keeps response order, so every assertion below checks ordering as well as membership.
        int[] Ids(JToken body) => body["records"].Select(r => (int)r["id_classification"]).ToArray();

        // From start 0 with length 2 only the two earliest start dates come back, d3 then d1,
        // while recordsTotalCount still counts all 3 rows and draw echoes 5.
        var page = await Browse(admin, new { columns, order = byDate, start = 0, length = 2, draw = 5 });
        Assert.Equal((true, 5, 3), ((bool)page["result"], (int)page["draw"], (int)page["recordsTotalCount"]));
        Assert.Equal(new[] { d3.ID_DTIME, d1.ID_DTIME }, Ids(page));
        // records[1] is d1, the one row with every navigation filled.
        var record = page["records"][1];
        // cxtid and context come from the DTC's CXT, area110 from its location name and
        // distribution_activities from the DTC name.
        Assert.Equal(("CXA" + tag, "Context A", "Jakarta", "Distribution A"), ((string)record["cxtid"], (string)record["context"], (string)record["area110"], (string)record["distribution_activities"]));
        Assert.Equal(("Hardware", "Paper jam", "Printer", userId), ((string)record["pareto"]["name"], (string)record["reason_1"]["name"], (string)record["problemarea"]["name"], (string)record["user"]["user_id"]));
        // start_date is compared as Unix seconds of the local DateTime, and prodesc is expected to
        // carry PROCKEY's PROBLEM_ROOT_CAUSE.
        Assert.Equal((new DateTimeOffset(d1.START_DATE.Value).ToUnixTimeSeconds(), "jam", "cleaned", "Worn roller"), ((long)record["start_date"], (string)record["problem"], (string)record["solution"], (string)record["prockey"]["prodesc"]));

        // Role scopes: the user sees its own rows, the engineer the rows of its contexts' locations.
        Assert.Equal(new[] { d3.ID_DTIME, d1.ID_DTIME }, Ids(await Browse(user, new { columns, order = byDate, start = 0, length = 10 })));
        // d1 is the only row under context A's location, the one linked to the engineer.
        Assert.Equal(new[] { d1.ID_DTIME }, Ids(await Browse(engineer, new { columns, order = byDate, start = 0, length = 10 })));

        // Search (a text, a number, a dd/MM/yyyy date), filters ("and" through a navigation, "or").
        Assert.Equal(new[] { d3.ID_DTIME, d2.ID_DTIME }, Ids(await Browse(admin, new { search = "Network", columns, order = byDate, start = 0, length = 10 })));
        // A numeric search matches the ID_DTIME column and keeps d2 alone.
        Assert.Equal(new[] { d2.ID_DTIME }, Ids(await Browse(admin, new { search = d2.ID_DTIME.ToString(), columns, order = byDate, start = 0, length = 10 })));
        // Read day first, this text matches only d1's start date.
        Assert.Equal(new[] { d1.ID_DTIME }, Ids(await Browse(admin, new { search = "10/01/2026", columns, order = byDate, start = 0, length = 10 })));
        // The property is a dotted path from the downtime through DTC, CXT and LOC; d2 and d3 both
        // reach context B's location.
        var andFilter = new[] { new { property = "DTC.CXT.LOC.NAME", value = "Surabaya", conjunction = "and" } };
        Assert.Equal(new[] { d3.ID_DTIME, d2.ID_DTIME }, Ids(await Browse(admin, new { filters = andFilter, columns, order = byDate, start = 0, length = 10 })));
        // With "or" the conditions are united: d1 matches by pareto, d2 by user id, and d3 by
        // neither.
        var orFilters = new[] { new { property = "PARETO.NAME", value = "Hardware", conjunction = "or" }, new { property = "USER_ID", value = "someone", conjunction = "or" } };
        Assert.Equal(new[] { d1.ID_DTIME, d2.ID_DTIME }, Ids(await Browse(admin, new { filters = orFilters, columns, order = byDate, start = 0, length = 10 })));

        // A start month keeps later rows: newest first, or oldest first when an end date is given too.
        Assert.Equal(new[] { d2.ID_DTIME, d1.ID_DTIME }, Ids(await Browse(admin, new { start_date = "2026-01", columns, order = Array.Empty<object>(), start = 0, length = 10 })));
        Assert.Equal(new[] { d1.ID_DTIME, d2.ID_DTIME }, Ids(await Browse(admin, new { start_date = "2026-01", end_date = "2026-02", columns, order = Array.Empty<object>(), start = 0, length = 10 })));

        // A user with a null CXTID is answered Unauthorized with result false.
        Assert.False((bool)(await Browse(noContext, new { columns, order = byDate, start = 0, length = 10 }, HttpStatusCode.Unauthorized))["result"]);
        // A length of 0 is answered with the non-standard status 512 and a fixed message.
        Assert.Equal("Classification report cannot be loaded.", (string)(await Browse(admin, new { columns, order = byDate, start = 0, length = 0 }, (HttpStatusCode)512))["message"]);
        // An empty body is refused with BadRequest, not with the report's own error answer.
        Assert.Equal(HttpStatusCode.BadRequest, (await admin.PostAsync("svc/Downtimes/BrowseClassification", new StringContent("", System.Text.Encoding.UTF8, "application/json"))).StatusCode);
    }
}
