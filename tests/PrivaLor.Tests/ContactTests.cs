/*
 * Drives the contact tab end to end, with a local mail server that is started once for the class
 * and receives what the form sends. Static fields initialise in the order they are declared, so
 * MailPort exists before StartMail reads it. The certificate variable is set before that server
 * starts, and each test's constructor then points the app's SMTP port at it.
 */
using System;
using System.IO;
using MimeKit;
using PrivaLor.Services;
using Xunit;

namespace PrivaLor.Tests
{
    public class ContactTests : AppTest
    {
        static readonly int MailPort = FreePort();
        static readonly StationServer.MailStore Mail = StartMail();

        static StationServer.MailStore StartMail()
        {
            Environment.SetEnvironmentVariable("PRIVALOR_SMTP_CERT", Path.Combine(Path.GetTempPath(), "privalor-smtp-test.cer"));
            return StationServer.StartMail(MailPort);
        }

        public ContactTests()
        {
            StartApp();
            // Set after StartApp, so the app's mail sending goes to the test server's free port.
            Settings.SmtpPort = MailPort;
            Tap("Contact");
        }

        [Fact]
        public void VerstuurSendsTheNameEmailAndMessageByMail()
        {
            Type("clientName", "Jan Jansen");
            Type("clientEmail", "jan@luisteraar.example");
            Type("clientMessage", "Graag meer hardstyle!");
            Tap("Verstuur");

            WaitFor(() => Mail.Messages.Count == 1, "the mail");
            MimeMessage mail = Mail.Messages[0];
            Assert.Equal("info@contact.example", mail.To.ToString());
            Assert.Equal("Naam: Jan Jansen\nEmail: jan@luisteraar.example\n\nGraag meer hardstyle!", mail.TextBody.TrimEnd());
        }

        [Fact]
        public void TheFifthTapOnTheTitleShowsTheVersionAlert()
        {
            // Four taps on the title must leave no alert; only the fifth raises it.
            for (int tap = 1; tap <= 4; tap++)
            {
                Tap("Bericht versturen");
            }
            Assert.Empty(Alerts);

            Tap("Bericht versturen");
            WaitFor(() => Alerts.Contains("App version info: Date: 08-10-2023"), "the version alert");
        }
    }
}
