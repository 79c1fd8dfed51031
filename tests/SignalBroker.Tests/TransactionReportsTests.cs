/*
 * Checks that the print and verification transaction reports return today's rows with the person's
 * fields decrypted, upper-cased and the nik masked, using kiosks, forms, prints and a verification
 * created through the API.
 */
using Xunit;
using static SignalBroker.Tests.AppFixture;

namespace SignalBroker.Tests;

[Collection("app")]
public class TransactionReportsTests(AppFixture app)
{
    [Fact]
    public async Task Print_and_verification_rows_come_back_with_the_person_decrypted_and_the_nik_masked()
    {
        var admin = await app.ClientAs("admin");
        var kd = await Kiosk(admin, papers: 5);
        var other = await Kiosk(admin, papers: 5);
        await Seed.Forms(admin, kd, ("F" + kd, 2));
        await Seed.Forms(admin, other, ("F" + other, 2));
        var person = new { nik = "3273010101900001", nama = "Budi Santoso", jenis_kelamin = "laki-laki", tempat_lahir = "bandung", tanggal_lahir = "1990-01-01", print_id = "P1", source_print = "KIOSK", jenis_cetak = "1" };
        foreach (var k in new[] { kd, other })
            (await admin.PostAsync("svc/Prints", Json(new { kd_kiosk = k, no_blangko = "F" + k, no_certificate = "C" + k, person.nik, person.nama, person.jenis_kelamin, person.tempat_lahir, person.tanggal_lahir, person.print_id, person.source_print, person.jenis_cetak }))).EnsureSuccessStatusCode();
        (await admin.PostAsync("svc/Verifications", Json(new { kd_kiosk = kd, client_id = "C" + kd, nik = "3273020202800002", nama = "Siti", jenis_kelamin = "p", tempat_lahir = "bogor", tanggal_lahir = "1980-02-02" }))).EnsureSuccessStatusCode();
        var today = DateTime.Now.ToString("yyyy-MM-dd");

        var prints = await Read(await admin.PostAsync("svc/Reports/get-by-transaction-cetak", Json(new { start_date = today, end_date = today, kd_kiosk = kd, draw = 4 })));
        var row = prints["data"].Single();
        // draw 4 is echoed, jenis_cetak '1' is reported as 'Ada', and the nik keeps its first
        // eleven digits followed by four asterisks, so sixteen digits become fifteen characters.
        Assert.Equal((4, kd, "Ada", "BUDI SANTOSO", "32730101019****", "BANDUNG", "LAKI-LAKI"),
            ((int)prints["draw"], (string)row["kd_kiosk"], (string)row["jenis_cetak"], (string)row["decrypt_nama"], (string)row["decrypt_nik"], (string)row["decrypt_tempat_lahir"], (string)row["decrypt_jenis_kelamin"]));
        // The kiosk list is not narrowed to the requested kiosk.
        Assert.Contains(prints["kiosk"], k => (string)k["kd_kiosk"] == other);
        // A search that matches no one, or a range with no rows, gives an empty data list.
        Assert.Empty((await Read(await admin.PostAsync("svc/Reports/get-by-transaction-cetak", Json(new { kd_kiosk = kd, search = "nobody" }))))["data"]);
        Assert.Empty((await Read(await admin.PostAsync("svc/Reports/get-by-transaction-cetak", Json(new { start_date = "2001-01-01", end_date = "2001-01-31", kd_kiosk = kd }))))["data"]);

        // The lower-case search still matches the verification, whose name comes back upper case.
        var verifs = await Read(await admin.PostAsync("svc/Reports/get-by-transaction-verif", Json(new { start_date = today, end_date = today, kd_kiosk = kd, search = "siti" })));
        var verif = verifs["data"].Single();
        Assert.Equal(("KIOSK", "SITI", "32730202028****", "BOGOR"), ((string)verif["source"], (string)verif["decrypt_nama"], (string)verif["decrypt_nik"], (string)verif["decrypt_tempat_lahir"]));
    }
}
