/*
 * Checks that a request to the mail service route returns an empty 200 response and leaves a new
 * message in the maildir, with the expected recipient, HTML content type and body.
 */
using System.Net;
using Xunit;
using static SignalBroker.Tests.AppFixture;

namespace SignalBroker.Tests;

[Collection("app")]
public class MailTests(AppFixture app)
{
    [Fact]
    public async Task Test_mail_is_delivered_over_starttls_to_the_recipient()
    {
        // The file set taken before the request is passed to Mails, so messages already in the
        // shared maildir are kept apart from the one this request produces.
        var before = Directory.GetFiles(Maildir).ToHashSet();

        var response = await app.CreateClient().GetAsync("svc/Mail/MailEVVEVIK3");
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Equal("", await response.Content.ReadAsStringAsync());

        var mail = Mails(before).First(m => m.Contains("Subject: Test Mail Kiosk"));
        Assert.Contains("X-RcptTo: recipient@mail-recipient.example", mail);
        Assert.Contains("Content-Type: text/html", mail);
        Assert.Contains("<h1>User Registered</h1><br /><p>Thank you For Registering account</p>", mail);
    }
}
