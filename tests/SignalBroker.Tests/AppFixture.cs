using System.IdentityModel.Tokens.Jwt;
using System.Net.Http.Headers;
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Npgsql;
using SignalBroker.Models;
using Xunit;

namespace SignalBroker.Tests;

/// <summary>
/// Starts the program once per test run on a database of its own, which the start migrates,
/// and drops that database at the end.
/// </summary>
public class AppFixture : WebApplicationFactory<Program>
{
    public readonly string Database = "signalbroker_test_" + Guid.NewGuid().ToString("N")[..12];
    string ConnectionString => $"Host=127.0.0.1;Port=5432;Database={Database};Username=postgres;Password=postgres";

    public AppFixture()
    {
        // Builds the host now, so the start's migration runs before the first test.
        _ = Server;
    }

    protected override void ConfigureWebHost(Microsoft.AspNetCore.Hosting.IWebHostBuilder builder)
    {
        builder.UseSetting("ConnectionStrings:DefaultConnection", ConnectionString);
    }

    /// <summary>Runs a piece of work on a fresh context of the program's own services.</summary>
    public async Task<T> Db<T>(Func<SignalDataContext, Task<T>> work)
    {
        using var scope = Services.CreateScope();
        return await work(scope.ServiceProvider.GetRequiredService<SignalDataContext>());
    }

    /// <summary>Stores a user with a bcrypt hash of the password, as the login expects.</summary>
    public Task<USER> AddUser(string email, string password, string role, int status = 1, string branch_id = null) => Db(async db =>
    {
        var user = new USER
        {
            user_id = "U" + Guid.NewGuid().ToString("N")[..8],
            username = email.Split('@')[0],
            email = email,
            role = role,
            branch_id = branch_id,
            password = BCrypt.Net.BCrypt.HashPassword(password),
            status = status,
            created_at = DateTime.Now
        };
        db.USERs.Add(user);
        await db.SaveChangesAsync();
        return user;
    });

    /// <summary>A client logged in through api/Auth/login as a new user of the given role.</summary>
    public async Task<HttpClient> ClientAs(string role)
    {
        var email = $"{role}-{Guid.NewGuid():N}@kiosk.example";
        await AddUser(email, "secret", role);
        var client = CreateClient();
        var login = await client.PostAsync("api/Auth/login", Json(new { email, password = "secret" }));
        var token = (string)JObject.Parse(await login.Content.ReadAsStringAsync())["token"];
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
        return client;
    }

    public static StringContent Json(object body) =>
        new(Newtonsoft.Json.JsonConvert.SerializeObject(body), System.Text.Encoding.UTF8, "application/json");

    public static async Task<JToken> Read(HttpResponseMessage response) =>
        JToken.Parse(await response.Content.ReadAsStringAsync());

    public static string Code(string prefix) => prefix + Guid.NewGuid().ToString("N")[..6].ToUpper();

    public static string UserId(HttpClient client) =>
        new JwtSecurityTokenHandler().ReadJwtToken(client.DefaultRequestHeaders.Authorization.Parameter).Claims.First(c => c.Type == "user_id").Value;

    /// <summary>A kiosk through svc/Kiosks, with access rows through svc/Engineers/AddKiosk and, unless papers is null, its printer holding that many sheets.</summary>
    public static async Task<string> Kiosk(HttpClient c, string branch = null, int? papers = null, string location = null, params string[] users)
    {
        var kd = Code("K");
        Assert.Equal(201, (int)(await Read(await c.PostAsync("svc/Kiosks", Json(new { kd_kiosk = kd, branch_id = branch, location = location ?? "Lobby " + kd, address = "Jl. " + kd, province = "Jawa Barat" }))))["code"]);
        foreach (var user in users) (await c.PostAsync("svc/Engineers/AddKiosk", Json(new { user_id = user, kd_kiosk = kd }))).EnsureSuccessStatusCode();
        if (papers != null)
            (await c.PostAsync("svc/Printers", Json(new { kd_kiosk = kd, printer_name = "EPSON L1800", papers_qty = papers }))).EnsureSuccessStatusCode();
        return kd;
    }

    /// <summary>A client of the hub at /messaging, not started yet.</summary>
    public HubConnection HubClient() => new HubConnectionBuilder().WithUrl(new Uri(Server.BaseAddress, "messaging"), o =>
    {
        o.HttpMessageHandlerFactory = _ => Server.CreateHandler();
        o.Transports = HttpTransportType.LongPolling;
    }).Build();

    // The Maildir of the SMTP stand-in (stubs/smtp/start.sh).
    public const string Maildir = "/tmp/signalbroker-maildir/new";

    /// <summary>The mails delivered since the files of before. The body is quoted-printable: its soft line breaks are joined.</summary>
    public static IEnumerable<string> Mails(HashSet<string> before) =>
        Directory.GetFiles(Maildir).Where(f => !before.Contains(f)).Select(f => File.ReadAllText(f).Replace("=\n", ""));

    public override async ValueTask DisposeAsync()
    {
        await base.DisposeAsync();
        NpgsqlConnection.ClearAllPools();
        await using var conn = new NpgsqlConnection(ConnectionString.Replace(Database, "postgres"));
        await conn.OpenAsync();
        await new NpgsqlCommand($"DROP DATABASE IF EXISTS {Database} WITH (FORCE)", conn).ExecuteNonQueryAsync();
    }
}

[CollectionDefinition("app")]
public class AppCollection : ICollectionFixture<AppFixture> { }
