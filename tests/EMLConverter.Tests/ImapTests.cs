/*
 * Converts the samples into a live IMAP account and checks the server's folders with MailKit, then
 * checks that a refused login brings the user back. Login builds the option commands both tests
 * share, and it fails the test at once when the port variable is missing.
 */
using System;
using System.Linq;
using Xunit;

namespace EMLConverter.Tests
{
    /// <summary>
    /// Upload to the test IMAP server that .ci/run starts on this machine (IMAP_TEST_PORT).
    /// </summary>
    public class ImapTests
    {
        private static readonly string Port = Environment.GetEnvironmentVariable("IMAP_TEST_PORT");

        private static string[] Login(string password)
        {
            Assert.False(string.IsNullOrEmpty(Port), "IMAP_TEST_PORT is not set: start the test server as the README says");
            // The first command selects IMAP. Convert already takes the format, so the upload test
            // drops it with Skip(1).
            return new[] { "choose PopupExportType IMAP", "type Tab3Box4EditEmail test@example.com", "type Tab3Box4EditPassword " + password,
                "type Tab3Box4EditHost 127.0.0.1", "type Tab3Box4EditPort " + Port };
        }

        [Fact]
        public void UploadsEachFolderIntoTheServerFolders()
        {
            using (var app = new AppRunner())
            {
                string dir = app.Samples();
                app.Convert("IMAP", dir, Login("secret").Skip(1).Concat(new[] { "click CheckDefault" }).ToArray());

                using (var client = new MailKit.Net.Imap.ImapClient())
                {
                    // SecureSocketOptions.None connects in plain text to the local test server.
                    client.Connect("127.0.0.1", int.Parse(Port), MailKit.Security.SecureSocketOptions.None);
                    client.Authenticate("test@example.com", "secret");
                    // The uploaded folders are looked for under the root of the first personal
                    // namespace.
                    var root = client.GetFolder(client.PersonalNamespaces[0]);
                    var inFolder = root.GetSubfolder("in");
                    inFolder.Open(MailKit.FolderAccess.ReadOnly);
                    // in holds the root folder's three saved messages, and sub, nested inside it,
                    // holds its one.
                    Assert.Equal(3, inFolder.Count);
                    var sub = inFolder.GetSubfolder("sub");
                    sub.Open(MailKit.FolderAccess.ReadOnly);
                    Assert.Equal("From line", sub.GetMessage(0).Subject);
                    client.Disconnect(true);
                }
            }
        }

        [Fact]
        public void AWrongPasswordIsRefusedAndReturnsToTheOptions()
        {
            using (var app = new AppRunner())
            {
                var commands = new[] { "click Tab1AddFolder", app.Samples(), "click NextButton", "wait NextButton", "click NextButton" }
                    .Concat(Login("wrong")).Concat(new[] { "click NextButton", "wait", "", "show TabView", "quit", "1001" });
                string output = app.Run(commands.ToArray());

                Assert.Contains("ALERT Warning | Authentication failed | Email or password is wrong.", output);
                // index=2 means the tab view is back on its third tab, where the IMAP fields are.
                Assert.Contains("index=2", output);
            }
        }
    }
}
