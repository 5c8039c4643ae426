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
        public string Eml(string folder, string name, string subject, string body = "Hello there.", string extraHeaders = "")
        {
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, name);
            File.WriteAllText(path, "From: Alice Sender <alice@example.com>\r\nTo: Bob <bob@example.com>\r\nCc: carol@example.com\r\n" + extraHeaders +
                "Subject: " + subject + "\r\nDate: Mon, 14 Dec 2026 10:07:00 +0000\r\nMessage-ID: <" + Guid.NewGuid().ToString("N") + "@example.com>\r\n" +
                "MIME-Version: 1.0\r\nContent-Type: text/plain; charset=utf-8\r\n\r\n" + body + "\r\n");
            return path;
        }

        public void Dispose()
        {
            try { Directory.Delete(Home, true); } catch { }
        }
    }
}
