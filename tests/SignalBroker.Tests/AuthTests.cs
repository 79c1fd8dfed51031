/*
 * Checks login and role-based access over HTTP. A good login answers code 200 with the role, and
 * the returned JWT carries the same role claim. Sent as a bearer token, it opens an admin route,
 * while a verifikator gets 403 and a request without a token gets 401. A wrong password and an
 * inactive user both get HTTP 200 with body code 401, the same message and an empty token.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Net;
using Xunit;
using static SignalBroker.Tests.AppFixture;

namespace SignalBroker.Tests;

[Collection("app")]
public class AuthTests(AppFixture app)
{
    [Fact]
    public async Task Login_gives_a_token_with_the_users_role_that_opens_its_endpoints_only()
    {
        await app.AddUser("admin1@kiosk.example", "rahasia", "admin");
        var client = app.CreateClient();

        var body = await Read(await client.PostAsync("api/Auth/login", Json(new { email = "admin1@kiosk.example", password = "rahasia" })));
        Assert.Equal(200, (int)body["code"]);
        Assert.Equal("admin", (string)body["role"]);
        var jwt = new JwtSecurityTokenHandler().ReadJwtToken((string)body["token"]);
        Assert.Equal("admin", jwt.Claims.First(c => c.Type == "role").Value);

        client.DefaultRequestHeaders.Authorization = new("Bearer", (string)body["token"]);
        Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("svc/AccessGroupKiosk")).StatusCode);

        var verifikator = await app.ClientAs("verifikator");
        Assert.Equal(HttpStatusCode.Forbidden, (await verifikator.GetAsync("svc/AccessGroupKiosk")).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await app.CreateClient().GetAsync("svc/AccessGroupKiosk")).StatusCode);
    }

    [Fact]
    public async Task Login_refuses_a_wrong_password_and_an_inactive_user()
    {
        await app.AddUser("user1@kiosk.example", "rahasia", "user");
        await app.AddUser("gone@kiosk.example", "rahasia", "user", status: 0);
        var client = app.CreateClient();

        // Both cases must produce exactly the same answer, so a change that told a wrong password
        // apart from an inactive account would fail this loop.
        foreach (var (email, password) in new[] { ("user1@kiosk.example", "salah"), ("gone@kiosk.example", "rahasia") })
        {
            var response = await client.PostAsync("api/Auth/login", Json(new { email, password }));
            var body = await Read(response);
            // Failure is signalled in the body, not through the HTTP status.
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal(401, (int)body["code"]);
            Assert.Equal("Authentication failed", (string)body["message"]);
            Assert.Equal("", (string)body["token"]);
        }
    }
}
