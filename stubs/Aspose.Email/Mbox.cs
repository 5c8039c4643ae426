// Replacement for the members of the paid mail library (namespace Aspose.Email.Storage.Mbox) that the
// program calls: an mboxrd writer. MimeKit writes each message; this class adds the mboxrd framing.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using MimeKit;

namespace Aspose.Email.Storage.Mbox
{
    /// <summary>
    /// mboxrd: each message starts with "From &lt;sender or MAILER-DAEMON&gt; &lt;asctime date, UTC&gt;",
    /// is written with LF line endings, every line matching ^&gt;*From  gets one more '&gt;', and a
    /// blank line follows it. The stream is flushed after each message.
    /// </summary>
    public class MboxrdStorageWriter : IDisposable
    {
        private readonly Stream stream;
        private readonly bool leaveOpen;

        public MboxrdStorageWriter(Stream stream, bool leaveOpen)
        {
            this.stream = stream;
            this.leaveOpen = leaveOpen;
        }

        public void WriteMessage(Aspose.Email.MailMessage message)
        {
            MimeMessage mime = message.ToMimeMessage();
            var options = FormatOptions.Default.Clone();
            options.NewLineFormat = NewLineFormat.Unix;
            byte[] text;
            using (var buffer = new MemoryStream())
            {
                mime.WriteTo(options, buffer);
                text = buffer.ToArray();
            }

            string sender = mime.From.Mailboxes.FirstOrDefault()?.Address;
            if (string.IsNullOrEmpty(sender) || sender.IndexOfAny(new[] { ' ', '\t', '\r', '\n' }) >= 0)
                sender = "MAILER-DAEMON";
            DateTime date = mime.Headers.Contains(HeaderId.Date) && mime.Date != DateTimeOffset.MinValue
                ? mime.Date.UtcDateTime : DateTime.UtcNow;
            // asctime: "Mon Dec 14 10:07:00 2026", the day of month padded to two with a space.
            string asctime = date.ToString("ddd MMM ", CultureInfo.InvariantCulture)
                + date.Day.ToString(CultureInfo.InvariantCulture).PadLeft(2)
                + date.ToString(" HH:mm:ss yyyy", CultureInfo.InvariantCulture);
            Write("From " + sender + " " + asctime + "\n");

            using (var output = new MemoryStream(text.Length + 64))
            {
                int start = 0;
                while (start < text.Length)
                {
                    int end = Array.IndexOf(text, (byte)'\n', start);
                    int next = end < 0 ? text.Length : end + 1;
                    int length = (end < 0 ? text.Length : end) - start;
                    if (length > 0 && text[start + length - 1] == '\r')
                        length--;                                   // LF line endings
                    if (IsFromLine(text, start, length))
                        output.WriteByte((byte)'>');
                    output.Write(text, start, length);
                    output.WriteByte((byte)'\n');
                    start = next;
                }
                output.WriteByte((byte)'\n');                       // blank line after the message
                output.Position = 0;
                output.CopyTo(stream);
            }
            stream.Flush();
        }

        /// <summary>Does the line match ^&gt;*From  ?</summary>
        private static bool IsFromLine(byte[] text, int start, int length)
        {
            int i = start, end = start + length;
            while (i < end && text[i] == '>')
                i++;
            const string from = "From ";
            if (end - i < from.Length)
                return false;
            for (int k = 0; k < from.Length; k++)
                if (text[i + k] != from[k])
                    return false;
            return true;
        }

        private void Write(string line)
        {
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(line);
            stream.Write(bytes, 0, bytes.Length);
        }

        public void Dispose()
        {
            stream.Flush();
            if (!leaveOpen)
                stream.Dispose();
        }
    }
}
