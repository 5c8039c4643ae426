// Replacement for the members of the paid mail library (namespace Aspose.Email.Mapi) that the
// program calls: a message loaded from .eml (MimeKit) that saves itself as an Outlook .msg (MsgKit).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MimeKit;

namespace Aspose.Email.Mapi
{
    public interface IMapiMessageItem
    {
    }

    public class MapiMessage : IMapiMessageItem, IDisposable
    {
        private readonly MimeMessage message;

        private MapiMessage(MimeMessage message)
        {
            this.message = message;
        }

        public static MapiMessage Load(string path)
        {
            return new MapiMessage(Mime.Load(path));
        }

        /// <summary>A mail gives itself; an .eml file never holds a distribution list.</summary>
        public IMapiMessageItem ToMapiMessageItem() => this;

        public string DisplayName => Subject;
        public string Subject => message.Subject ?? "";

        /// <summary>Writes an Outlook .msg with MsgKit.</summary>
        public void Save(string path)
        {
            MailboxAddress from = message.From.Mailboxes.FirstOrDefault();
            MailboxAddress sender = message.Sender ?? from;
            using (var email = new MsgKit.Email(
                new MsgKit.Sender(sender?.Address ?? "", sender?.Name ?? ""),
                new MsgKit.Representing(from?.Address ?? "", from?.Name ?? ""),
                Subject))
            {
                foreach (var to in message.To.Mailboxes)
                    email.Recipients.AddTo(to.Address, to.Name ?? "");
                foreach (var cc in message.Cc.Mailboxes)
                    email.Recipients.AddCc(cc.Address, cc.Name ?? "");
                foreach (var bcc in message.Bcc.Mailboxes)
                    email.Recipients.AddBcc(bcc.Address, bcc.Name ?? "");
                if (message.Headers.Contains(HeaderId.Date))
                    email.SentOn = message.Date.UtcDateTime;
                email.BodyText = Mime.TextBody(message);
                if (message.HtmlBody != null)
                    email.BodyHtml = message.HtmlBody;

                var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                foreach (var part in Mime.AttachmentParts(message))
                {
                    string name = Mime.FileName(part);
                    string unique = name;
                    for (int i = 2; !names.Add(unique); i++)
                        unique = Path.GetFileNameWithoutExtension(name) + " (" + i + ")" + Path.GetExtension(name);
                    bool inline = !part.IsAttachment && part.ContentId != null;
                    email.Attachments.Add(Mime.Content(part), unique, -1, inline, inline ? part.ContentId : null);
                }
                email.Save(path);
            }
        }

        /// <summary>
        /// Returns the wrapped MimeKit message itself, not a copy, so calling Dispose on this
        /// object also disposes the message it returned; Aspose's MapiMessage has no such member.
        /// </summary>
        public MimeMessage ToMimeMessage() => message;

        public void Dispose() => message.Dispose();
    }

    /// <summary>
    /// Holds no settings in this stub, unlike Aspose's class, which carries the options for
    /// converting a mail to MAPI.
    /// </summary>
    public class MapiConversionOptions
    {
    }

    public class MapiDistributionList : IMapiMessageItem
    {
        public MapiDistributionListMemberCollection Members { get; } = new MapiDistributionListMemberCollection();
    }

    public class MapiDistributionListMemberCollection : List<MapiDistributionListMember>
    {
    }

    public class MapiDistributionListMember
    {
        public string DisplayName { get; set; }
        public string EmailAddress { get; set; }
    }
}
