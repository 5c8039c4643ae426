// Replacement for the members of the paid mail library (namespace Aspose.Email) that the program
// calls: a loaded .eml message, its addresses, attachments and save options. MimeKit does the work.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using MimeKit;
using MimeKit.Text;

namespace Aspose.Email
{
    public class MailMessage : IDisposable
    {
        private readonly MimeMessage message;

        private MailMessage(MimeMessage message)
        {
            this.message = message;
        }

        /// <summary>Parses the .eml file with MimeKit; throws FormatException on a file that is no message.</summary>
        public static MailMessage Load(string path)
        {
            // Only MIME text is parsed here, whereas Aspose.Email's Load also recognises other
            // formats such as Outlook MSG by their content.
            return new MailMessage(Mime.Load(path));
        }

        public string Subject => message.Subject ?? "";
        public MailAddress From => Mime.Addresses(message.From).FirstOrDefault();
        public MailAddressCollection To => Mime.Addresses(message.To);
        public MailAddressCollection CC => Mime.Addresses(message.Cc);
        public MailAddressCollection Bcc => Mime.Addresses(message.Bcc);
        public DateTime Date => Mime.Date(message);
        public string Body => Mime.TextBody(message);
        public string HtmlBody => message.HtmlBody ?? "";
        public bool IsBodyHtml => message.HtmlBody != null;
        public string MessageId => message.MessageId ?? "";

        public AttachmentCollection Attachments
        {
            get
            {
                var list = new AttachmentCollection();
                list.AddRange(Mime.AttachmentParts(message).Select(p => new Attachment(p)));
                return list;
            }
        }

        /// <summary>
        /// In both Save overloads the options are ignored and the message is always written as
        /// MIME, whereas Aspose.Email writes the format that the given SaveOptions name.
        /// </summary>
        public void Save(string path, SaveOptions options)
        {
            message.WriteTo(path);
        }

        public void Save(Stream stream, SaveOptions options)
        {
            message.WriteTo(stream);
        }

        public MimeMessage ToMimeMessage() => message;

        public void Dispose() => message.Dispose();
    }

    public class MailAddress
    {
        internal MailAddress(string address, string displayName)
        {
            Address = address ?? "";
            DisplayName = displayName ?? "";
        }

        public string Address { get; }
        public string DisplayName { get; }

        public override string ToString() => DisplayName.Length > 0 ? DisplayName + " <" + Address + ">" : Address;
    }

    public class MailAddressCollection : List<MailAddress>
    {
        public override string ToString() => string.Join(", ", this);
    }

    public class AttachmentCollection : List<Attachment>
    {
    }

    public class Attachment
    {
        private readonly MimeEntity part;

        internal Attachment(MimeEntity part)
        {
            this.part = part;
            Name = Mime.FileName(part);
            ContentType = new ContentType(part.ContentType.MimeType);
        }

        public string Name { get; }

        /// <summary>The decoded content, a new stream at position 0 each time.</summary>
        public Stream ContentStream => Mime.Content(part);

        public ContentType ContentType { get; }

        public void Save(string path)
        {
            using (var content = ContentStream)
            using (var file = File.Create(path))
                content.CopyTo(file);
        }
    }

    public class ContentType
    {
        internal ContentType(string mediaType)
        {
            MediaType = mediaType;
        }

        public string MediaType { get; }
    }

    public abstract class SaveOptions
    {
        public static EmlSaveOptions DefaultEml => new EmlSaveOptions();
    }

    public class EmlSaveOptions : SaveOptions
    {
    }

    public class MsgLoadOptions
    {
        /// <summary>
        /// Nothing in this stub reads these flags, while Aspose.Email applies them when loading MSG
        /// files.
        /// </summary>
        public bool PreserveEmbeddedMessageFormat { get; set; }
        public bool PreserveTnefAttachments { get; set; }
    }

    /// <summary>What MailMessage and MapiMessage share: reading a MimeKit message.</summary>
    internal static class Mime
    {
        internal static MimeMessage Load(string path)
        {
            var message = MimeMessage.Load(path);
            if (message.Headers.Count == 0)
            {
                message.Dispose();
                throw new FormatException("Not a mail message: " + path);
            }
            return message;
        }

        internal static MailAddressCollection Addresses(InternetAddressList list)
        {
            var result = new MailAddressCollection();
            result.AddRange(list.Mailboxes.Select(m => new MailAddress(m.Address, m.Name)));
            return result;
        }

        internal static DateTime Date(MimeMessage message)
        {
            if (!message.Headers.Contains(HeaderId.Date) || message.Date == DateTimeOffset.MinValue)
                return DateTime.MinValue;
            return message.Date.LocalDateTime;
        }

        /// <summary>The text/plain body; else the HTML body as text; else "".</summary>
        internal static string TextBody(MimeMessage message)
        {
            if (message.TextBody != null)
                return message.TextBody;
            if (message.HtmlBody != null)
                return HtmlToText(message.HtmlBody);
            return "";
        }

        /// <summary>
        /// HTML as plain text, read with MimeKit's HTML tokenizer (MimeKit 4.18 has no HtmlToText
        /// converter): character data with its white space collapsed, a line break for br and at
        /// block elements, nothing from head, script or style.
        /// </summary>
        internal static string HtmlToText(string html)
        {
            var text = new StringBuilder();
            var tokenizer = new HtmlTokenizer(new StringReader(html));
            bool skip = false;
            while (tokenizer.ReadNextToken(out HtmlToken token))
            {
                if (token is HtmlTagToken tag)
                {
                    switch (tag.Id)
                    {
                        case HtmlTagId.Head: case HtmlTagId.Script: case HtmlTagId.Style: case HtmlTagId.Title:
                            skip = !tag.IsEndTag && !tag.IsEmptyElement;
                            break;
                        case HtmlTagId.Br:
                            text.Append('\n');
                            break;
                        case HtmlTagId.P: case HtmlTagId.Div: case HtmlTagId.TR: case HtmlTagId.LI:
                        case HtmlTagId.Table: case HtmlTagId.BlockQuote: case HtmlTagId.Pre: case HtmlTagId.HR:
                        case HtmlTagId.UL: case HtmlTagId.OL: case HtmlTagId.H1: case HtmlTagId.H2:
                        case HtmlTagId.H3: case HtmlTagId.H4: case HtmlTagId.H5: case HtmlTagId.H6:
                            if (text.Length > 0 && text[text.Length - 1] != '\n')
                                text.Append('\n');
                            break;
                        case HtmlTagId.TD: case HtmlTagId.TH:
                            if (!tag.IsEndTag && text.Length > 0 && text[text.Length - 1] != '\n')
                                text.Append('\t');
                            break;
                    }
                }
                else if (token is HtmlDataToken data && !skip)
                {
                    foreach (char c in data.Data)
                    {
                        if (!char.IsWhiteSpace(c) || c == '\u00a0')
                            text.Append(c == '\u00a0' ? ' ' : c);
                        else if (text.Length > 0 && !char.IsWhiteSpace(text[text.Length - 1]))
                            text.Append(' ');
                    }
                }
            }
            return text.ToString().Trim();
        }

        /// <summary>
        /// Attachments in message order: attached messages, parts marked as attachments, and parts
        /// that are no text body (an inline image, or a file with a name).
        /// </summary>
        internal static IEnumerable<MimeEntity> AttachmentParts(MimeMessage message)
        {
            return message.BodyParts.Where(p => p is MessagePart
                || p is MimePart part && (part.IsAttachment || part.FileName != null || !(part is TextPart)));
        }

        internal static string FileName(MimeEntity part)
        {
            string name = part is MimePart mimePart ? mimePart.FileName
                : part.ContentDisposition?.FileName ?? part.ContentType.Name;
            return string.IsNullOrEmpty(name) ? "attachment" : name;
        }

        internal static Stream Content(MimeEntity part)
        {
            var stream = new MemoryStream();
            if (part is MessagePart messagePart)
                messagePart.Message?.WriteTo(stream);
            else
                ((MimePart)part).Content?.DecodeTo(stream);
            stream.Position = 0;
            return stream;
        }
    }
}
