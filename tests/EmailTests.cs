/*
 * Sends real messages through a local SMTP test server and reads them back from the mail folder it
 * writes. It checks the header lines that Email builds: From, Sender, To, Cc, a header listing
 * every envelope recipient, and attachment parts with their content types. Each send uses its own
 * subject so that Delivered can pick that message out of a shared folder. The last test logs in to
 * a local POP3 server with a good password and a bad one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DALSATIX.Net;
using Xunit;

namespace DALSATIX.Tests
{
    /// <summary>
    /// Against the aiosmtpd that run.sh starts on 127.0.0.1:2525, delivering to a maildir, and the
    /// dovecot POP3 server on 127.0.0.1:995.
    /// </summary>
    public class EmailTests
    {
        /// <summary>
        /// Host serves both the SMTP and POP3 tests; Port is used only for SMTP.
        /// </summary>
        const string Host = "127.0.0.1";
        const int Port = 2525;

        /// <summary>The delivered message with this subject, waited for up to ten seconds.</summary>
        static string Delivered(string subject)
        {
            // The run folder comes from the environment; if the variable is unset, Path.Combine
            // throws on the null first part.
            string folder = Path.Combine(Environment.GetEnvironmentVariable("DALSATIX_TEST_RUN"), "mail", "new");
            // Polls up to a hundred times with 100 ms between tries, about ten seconds in all; the
            // folder may not exist until the first message arrives.
            for (int i = 0; i < 100; i++)
            {
                if (Directory.Exists(folder))
                {
                    // The newline on both sides of the subject stops a short subject from matching
                    // a longer one that starts with it, such as "async" inside "async two".
                    string message = Directory.GetFiles(folder).Select(File.ReadAllText).FirstOrDefault(m => m.Contains($"\nSubject: {subject}\n"));
                    if (message != null)
                        return message;
                }

                Thread.Sleep(100);
            }

            throw new TimeoutException($"No message '{subject}' delivered.");
        }

        /// <summary>
        /// A new stream on each call, so no two attachments share a read position.
        /// </summary>
        static MemoryStream Pdf() => new MemoryStream(Encoding.ASCII.GetBytes("%PDF-1.4 test"));

        [Fact]
        public void SendsWithNamedAddressesAndAttachments()
        {
            // The arguments run: host and port, login and password, the account's name and
            // address, then From, To and Cc as name/address pairs, then a blind-copy pair,
            // subject, body, two flags, and the attachment name and stream. Semicolon-separated
            // names pair with addresses by position.
            Email.Send(Host, Port, "user", "pw", "Desk", "desk@example.com", "Ann", "ann@example.com", "Bob;Cy", "bob@example.com;cy@example.com", "Dee", "dee@example.com", null, "eve@example.com", "single", "body", false, false, "report.pdf", Pdf());
            string message = Delivered("single");
            Assert.Contains("From: \"Ann\" <ann@example.com>", message);
            Assert.Contains("Sender: \"Desk\" <desk@example.com>", message);
            Assert.Contains("To: \"Bob\" <bob@example.com>, \"Cy\" <cy@example.com>", message);
            Assert.Contains("Cc: \"Dee\" <dee@example.com>", message);
            // The address passed just before the subject appears only here and in neither To nor
            // Cc, so it is delivered as a blind copy.
            Assert.Contains("X-RcptTo: bob@example.com, cy@example.com, eve@example.com, dee@example.com", message);
            Assert.Contains("Content-Type: application/pdf; name=report.pdf", message);
            Assert.Contains(Convert.ToBase64String(Encoding.ASCII.GetBytes("%PDF-1.4 test")), message);

            // no From: the account's own address, so no Sender; attachments typed from their extension
            Email.Send(Host, Port, "user", "pw", "Desk", "desk@example.com", null, null, null, "bob@example.com", null, null, null, null, "listed", "body", true, false, new List<string> { "a.pdf", "b.txt" }, new List<Stream> { Pdf(), Pdf() });
            // The list overload above takes parallel lists of file names and streams and pairs
            // them by index.
            message = Delivered("listed");
            Assert.Contains("From: \"Desk\" <desk@example.com>", message);
            Assert.DoesNotContain("Sender:", message);
            // When no display name is given, the address itself is quoted as the name.
            Assert.Contains("To: \"bob@example.com\" <bob@example.com>", message);
            Assert.Contains("Content-Type: application/pdf; name=a.pdf", message);
            Assert.Contains("Content-Type: text/plain; name=b.txt", message);
        }

        [Fact]
        public async Task SendAsyncReportsSuccess()
        {
            Assert.True(await Email.SendAsync(Host, Port, "user", "pw", "Desk", "desk@example.com", "Ann", "ann@example.com", null, "bob@example.com", null, "dee@example.com", null, null, "async", "body", false, false, new List<string> { "r.pdf" }, new List<Stream> { Pdf() }));
            string message = Delivered("async");
            Assert.Contains("From: \"Ann\" <ann@example.com>", message);
            Assert.Contains("Sender: \"Desk\" <desk@example.com>", message);
            Assert.Contains("Cc: \"dee@example.com\" <dee@example.com>", message);
            Assert.Contains("Content-Type: application/pdf; name=r.pdf", message);

            // two sends at once each get their own result: port 1 refuses the connection
            Task<bool> good = Email.SendAsync(Host, Port, "user", "pw", "Desk", "desk@example.com", null, null, null, "bob@example.com", null, null, null, null, "async two", "body", false, false, null, null);
            Task<bool> bad = Email.SendAsync(Host, 1, "user", "pw", "Desk", "desk@example.com", null, null, null, "bob@example.com", null, null, null, null, "async refused", "body", false, false, null, null);
            Assert.Equal(new[] { true, false }, await Task.WhenAll(good, bad));
        }

        [Fact]
        public void SendsNameAddressFormsAndTestMessage()
        {
            // This overload takes each address field as free text, either "Name <address>" or a
            // bare address, separated by commas; the attachment's content type is passed
            // explicitly here, not taken from its extension.
            Email.Send(Host, Port, "user", "pw", "Desk", "desk@example.com", "Ann <ann@example.com>", "Bob <bob@example.com>, cy@example.com", "Dee <dee@example.com>", null, "parsed", "body", false, "notes.csv", Pdf(), "text/csv", false);
            string message = Delivered("parsed");
            Assert.Contains("From: \"Ann\" <ann@example.com>", message);
            Assert.Contains("Sender: \"Desk\" <desk@example.com>", message);
            Assert.Contains("To: \"Bob\" <bob@example.com>, \"cy@example.com\" <cy@example.com>", message);
            Assert.Contains("Cc: \"Dee\" <dee@example.com>", message);
            Assert.Contains("Content-Type: text/csv; name=notes.csv", message);

            // An address that won't parse throws FormatException; its message names the field,
            // then the bad address, then the display name in brackets.
            var error = Assert.Throws<FormatException>(() => Email.Send(Host, Port, "user", "pw", "Desk", "desk@example.com", null, "Bob <not an address>", null, null, "bad", "body", false, null, null, null, false));
            Assert.StartsWith("Invalid TO address: not an address (Bob)", error.Message);

            // The short overload sends a fixed test message from the account to itself, with the
            // first argument placed in both the subject and the body.
            Email.Send("APP", Host, Port, "user", "pw", "Desk", "desk@example.com", false);
            message = Delivered("APP SMTP Test Message");
            Assert.Contains("From: \"Desk\" <desk@example.com>", message);
            Assert.Contains("To: \"Desk\" <desk@example.com>", message);
            Assert.Contains("This is an e-mail message sent automatically by the APP software", message);
        }

        [Fact]
        public void PopBeforeSmtpAuthLogsIn()
        {
            // A good login returns normally; a rejected password surfaces as
            // InvalidOperationException whose message begins with the PASS step.
            Email.PopBeforeSmtpAuth(Host, "test", "secret");
            var error = Assert.Throws<InvalidOperationException>(() => Email.PopBeforeSmtpAuth(Host, "test", "wrong"));
            Assert.StartsWith("Error on PASS: ", error.Message);
        }
    }
}
