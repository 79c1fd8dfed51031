// Stand-in for the outside Veldavia API used by this project's callers (AppSettings.VeldaviaUrl in
// BlangkoController, KiosksController.Refill, UlangCetakController and PermintaanVerifikasiController).
// Written from those callers alone: the four POST paths they call, accounts sharing one password,
// issued bearer tokens with an expiry, blank-form codes and their availability, and printed
// code/berkas/year links whose print status a reset clears. State starts from data.json (or the
// file named by --DataFile) and lives in memory until the process stops.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text.Json;

var builder = WebApplication.CreateBuilder(args);
var app = builder.Build();
var seed = JsonSerializer.Deserialize<Seed>(File.ReadAllText(app.Configuration["DataFile"] ?? "data.json"),
    new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
var tokens = new ConcurrentDictionary<string, (string user, DateTime expires)>();

// The account behind "Authorization: Bearer <token>", or null for a missing, unknown or expired token.
string UserOf(HttpRequest req)
{
    var header = req.Headers.Authorization.ToString();
    if (!header.StartsWith("Bearer ") || !tokens.TryGetValue(header[7..], out var t)) return null;
    if (t.expires > DateTime.UtcNow) return t.user;
    tokens.TryRemove(header[7..], out _);
    return null;
}
IResult Refused(string message) => Results.Json(new { error = true, message }, statusCode: 401);
IResult Answer(string refusal, string success) => Results.Ok(new { error = refusal != null, message = refusal ?? success });
// A code allotted to a kiosk is open to that kiosk and the service account only.
bool Allowed(string kiosk, string user) => kiosk == null || kiosk == user || user == seed.serviceAccount;
string NotYours(Berkas b, string user) => $"Blangko {b.KodeBlanko} tidak dicetak oleh kiosk {user}.";

app.MapPost("/Auth/Login", async (HttpRequest req) =>
{
    var form = req.HasFormContentType ? await req.ReadFormAsync() : null;
    string user = form?["username"].ToString(), password = form?["password"].ToString();
    if (string.IsNullOrEmpty(user) || password != seed.password || (user != seed.serviceAccount && !seed.kiosks.Contains(user)))
        return Refused("Username atau password salah.");
    var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(24));
    var expires = DateTime.UtcNow.AddSeconds(seed.tokenSeconds);
    tokens[token] = (user, expires);
    return Results.Ok(new { error = false, message = "Login berhasil.",
        data = new { username = user, kode = user, token = new { accessToken = token, expiredIn = expires } } });
});

app.MapPost("/Kiosk/CekKodeBlanko", (HttpRequest req, string[] codes) =>
{
    var user = UserOf(req);
    if (user == null) return Refused("Token tidak valid.");
    return Results.Ok((codes ?? []).Select(k => new
    {
        kodeBlanko = k,
        status = seed.codes.Any(c => c.kode == k && c.status && Allowed(c.kiosk, user))
    }));
});

app.MapPost("/Kiosk/CekLinkedBlanko", (HttpRequest req, Berkas b) =>
{
    var user = UserOf(req);
    if (user == null) return Refused("Token tidak valid.");
    b ??= new Berkas();
    var link = seed.links.FirstOrDefault(l => l.printed && l.KodeBlanko == b.KodeBlanko);
    return Answer(link == null ? $"Blangko {b.KodeBlanko} tidak tercetak untuk berkas manapun."
        : link.NoBerkas != b.NoBerkas || link.Tahun != b.Tahun ? $"Blangko {b.KodeBlanko} tidak tercetak untuk berkas {b.NoBerkas} tahun {b.Tahun}."
        : !Allowed(link.kiosk, user) ? NotYours(b, user) : null,
        $"Blangko {b.KodeBlanko} tercetak untuk berkas {b.NoBerkas} tahun {b.Tahun}.");
});

app.MapPost("/Kiosk/ResetStatusCetak", (HttpRequest req, ResetBody body) =>
{
    var user = UserOf(req);
    if (user == null) return Refused("Token tidak valid.");
    var b = body?.data ?? new Berkas();
    var link = seed.links.FirstOrDefault(l => l.KodeBlanko == b.KodeBlanko && l.NoBerkas == b.NoBerkas && l.Tahun == b.Tahun);
    string refusal;
    lock (seed)
    {
        refusal = link == null ? $"Data cetak blangko {b.KodeBlanko} berkas {b.NoBerkas} tahun {b.Tahun} tidak ditemukan."
            : !Allowed(link.kiosk, user) ? NotYours(b, user)
            : !link.printed ? $"Status cetak blangko {b.KodeBlanko} sudah direset oleh {link.resetBy} pada {link.resetAt:u}."
            : null;
        if (refusal == null) (link.printed, link.resetBy, link.resetAt) = (false, user, DateTime.UtcNow);
    }
    return Answer(refusal, $"Status cetak blangko {b.KodeBlanko} berhasil direset.");
});

app.Run(app.Configuration["Urls"] ?? "http://127.0.0.1:5080");

class Seed
{
    public string password { get; set; }
    public string serviceAccount { get; set; }
    public List<string> kiosks { get; set; }
    public int tokenSeconds { get; set; }
    public List<Code> codes { get; set; }
    public List<Link> links { get; set; }
}

class Code
{
    public string kode { get; set; }
    public bool status { get; set; }
    public string kiosk { get; set; }
}

class Berkas
{
    public string KodeBlanko { get; set; }
    public string NoBerkas { get; set; }
    public string Tahun { get; set; }
}

class Link : Berkas
{
    public string kiosk { get; set; }
    public bool printed { get; set; }
    public string resetBy { get; set; }
    public DateTime resetAt { get; set; }
}

class ResetBody
{
    public Berkas data { get; set; }
}
