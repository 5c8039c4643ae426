using System;
using System.Diagnostics;
using System.IO;

namespace EMLConverter.Tests
{
    /// <summary>
    /// Starts the built program as a user does, with HOME in a temporary folder, types the commands
    /// on its standard input and returns what it printed.
    /// </summary>
    public sealed class AppRunner : IDisposable
    {
        public string Home { get; }
        public string Desktop => Path.Combine(Home, "Desktop");

        public AppRunner()
        {
            Home = Path.Combine(Path.GetTempPath(), "emlconv-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Desktop);
        }

        public string Run(params string[] commands)
        {
            var info = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "EMLConverter.dll") + "\"")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                WorkingDirectory = AppContext.BaseDirectory
            };
            info.Environment["HOME"] = Home;
            info.Environment.Remove("XDG_CONFIG_HOME");
            using (Process process = Process.Start(info))
            {
                var error = process.StandardError.ReadToEndAsync();
                var output = process.StandardOutput.ReadToEndAsync();
                process.StandardInput.Write(string.Join("\n", commands) + "\n");
                process.StandardInput.Close();
                if (!process.WaitForExit(180000))
                {
                    process.Kill(true);
                    throw new TimeoutException("the program did not end: " + output.Result);
                }
                return output.Result + error.Result;
            }
        }

        /// <summary>
        /// Writes a small .eml file and returns its path.
        /// </summary>
        public string Eml(string folder, string name, string subject, string body = "Hello there.", string extraHeaders = "", string contentType = "text/plain; charset=utf-8")
        {
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, name);
            File.WriteAllText(path, "From: Alice Sender <alice@example.com>\r\nTo: Bob <bob@example.com>\r\nCc: carol@example.com\r\n" + extraHeaders +
                "Subject: " + subject + "\r\nDate: Mon, 14 Dec 2026 10:07:00 +0000\r\nMessage-ID: <" + Guid.NewGuid().ToString("N") + "@example.com>\r\n" +
                "MIME-Version: 1.0\r\nContent-Type: " + contentType + "\r\n\r\n" + body + "\r\n");
            return path;
        }

        /// <summary>
        /// The sample input: in/ with a plain message (Cc, Bcc, non-ASCII subject), an HTML-only
        /// message, one with an attachment and an empty file; in/sub/ with a message whose body has
        /// a line starting "From ". Returns the folder.
        /// </summary>
        public string Samples()
        {
            string dir = Path.Combine(Home, "in");
            Eml(dir, "plain.eml", "=?utf-8?B?" + System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("Grüße \"quoted\", comma")) + "?=", "Plain body text.", "Bcc: dave@example.com\r\n");
            Eml(dir, "html.eml", "Html only", "<html><body><p>Html <b>body</b> text</p></body></html>", "", "text/html");
            Eml(dir, "att.eml", "With attachment", "--b1\r\nContent-Type: text/plain\r\n\r\nSee the file.\r\n--b1\r\nContent-Type: text/plain; name=notes.txt\r\nContent-Disposition: attachment; filename=notes.txt\r\n\r\nattached notes\r\n--b1--", "", "multipart/mixed; boundary=b1");
            File.WriteAllText(Path.Combine(dir, "empty.eml"), "");
            Eml(Path.Combine(dir, "sub"), "from.eml", "From line", "First line\r\nFrom the start of a line\r\nlast");
            return dir;
        }

        /// <summary>
        /// Converts the folders to the format as a user does: Tab1 add folders, scan, Tab3 format
        /// and options, convert, answer the completion alert (Cancel) and the demo notice, quit.
        /// </summary>
        public string Convert(string format, string folders, params string[] options)
        {
            var commands = new System.Collections.Generic.List<string> { "click Tab1AddFolder", folders, "click NextButton", "wait NextButton", "click NextButton", "choose PopupExportType " + format };
            commands.AddRange(options);
            commands.AddRange(new[] { "click NextButton", "wait", "1001", "", "show Tab4Table", "quit", "1001" });
            return Run(commands.ToArray());
        }

        /// <summary>
        /// The dated folder that a conversion made on the Desktop.
        /// </summary>
        public string Output()
        {
            foreach (string dir in Directory.GetDirectories(Desktop))
            {
                if (Path.GetFileName(dir) != ConstantsDll.PRODUCTROOTDIR)
                {
                    return dir;
                }
            }
            throw new DirectoryNotFoundException("no output on the Desktop");
        }

        public void Dispose()
        {
            try { Directory.Delete(Home, true); } catch { }
        }
    }
}
