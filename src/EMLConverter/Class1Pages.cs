/*
 * Writes messages as HTML pages, CSV rows or Lotus Notes DXL documents. For HTML,
 * SetHtmlFileItemFolders or SetHtmlFolderItemFolders first set FL, the folder for pages, and FT,
 * an Attachments path under it, through SetPageFolders. SaveHtmlPage then saves the attachments,
 * maps their Content-IDs to relative links and builds a page around the body that GetBodyInner
 * trims. AppendCsvRow grows one CSV file per destination folder, with CsvRow quoting each field,
 * while SaveNotesDxl writes one DXL file per message, with WriteDxlItem and XmlSafe keeping the
 * values valid XML. SaveHtmlPage, AppendCsvRow and SaveNotesDxl catch their own exceptions, log
 * them and report 0 or 1.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace EMLConverter
{
    /// <summary>
    /// The converters that write pages and documents: HTML (6), CSV (12) and Lotus Notes DXL (11).
    /// </summary>
    public partial class Class1
    {
        /// <summary>
        /// HTML, a file item: its pages go into the destination, its attachments into
        /// FL/Attachments (made when a message has some).
        /// </summary>
        public void SetHtmlFileItemFolders(string itemName, ref string FL, string strDestPath, ref string FT)
        {
            SetPageFolders(strDestPath, ref FL, ref FT, "C1.SetHtmlFileItemFolders");
        }

        /// <summary>
        /// HTML, a folder item: strDestPath is already the item's own folder.
        /// </summary>
        public void SetHtmlFolderItemFolders(string itemName, string strDestPath, ref string FL, ref string FT)
        {
            SetPageFolders(strDestPath, ref FL, ref FT, "C1.SetHtmlFolderItemFolders");
        }

        /// <summary>
        /// Only the page folder is created here. FT is just a path until SaveHtmlPage creates it
        /// for the first attachment, so a message without attachments leaves no empty Attachments
        /// folder.
        /// </summary>
        private void SetPageFolders(string strDestPath, ref string FL, ref string FT, string strWhere)
        {
            try
            {
                Directory.CreateDirectory(strDestPath);
                FL = strDestPath;
                FT = Path.Combine(strDestPath, "Attachments");
            }
            catch (Exception es)
            {
                // Blanking both values makes the first check in SaveHtmlPage fail, so each message
                // of this item returns 1 instead of being written somewhere else.
                FL = string.Empty;
                FT = string.Empty;
                string strError = string.Format("{0} exception caught", es);
                Log.WriteErrorLog(" " + strError + " in " + strWhere);
            }
        }

        /// <summary>
        /// HTML (6): one page per message in FL, named from the subject: the header block, the HTML
        /// body (or the text body in &lt;pre&gt;), and links to the attachments saved into FT.
        /// 0 written, 1 skipped.
        /// </summary>
        public int SaveHtmlPage(Aspose.Email.Mapi.MapiMessage oMapiMessage, Aspose.Email.MailMessage message, string FL, string FT)
        {
            try
            {
                if (string.IsNullOrEmpty(FL) || !Directory.Exists(FL) || message == null)
                {
                    return 1;
                }
                // A subject of "  Re: plan " becomes "Re: plan"; a blank subject becomes "No
                // Subject".
                string strSubject = message.Subject.Trim().Length > 0 ? message.Subject.Trim() : "No Subject";
                // The page name comes from the sanitized subject plus .html, passed through
                // GetUniqueFilePath so it stays apart from existing pages.
                string strPage = GetUniqueFilePath(FL, ToSafeName(strSubject), ".html");

                // Attachments first, so the page can link them (and show inline images).
                List<string> links = new List<string>();
                List<string> names = new List<string>();
                Dictionary<string, string> cids = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                // The MIME body parts are listed once, and iPart only moves forward across all
                // attachments, so each part is matched at most once.
                List<MimeKit.MimeEntity> parts = new List<MimeKit.MimeEntity>(message.ToMimeMessage().BodyParts);
                int iPart = 0;
                foreach (Aspose.Email.Attachment att in message.Attachments)
                {
                    // The folder is created inside the loop, so it appears only when there is an
                    // attachment to save.
                    Directory.CreateDirectory(FT);
                    string strName = ToSafeName(att.Name), strExt = Path.GetExtension(strName);
                    // A name without an extension gets one from the media type; for example,
                    // "scan" sent as image/png is saved as "scan.png".
                    if (strExt.Length == 0 && MimeKit.MimeTypes.TryGetExtension(att.ContentType.MediaType, out strExt))
                    {
                        strName = strName + strExt;
                    }
                    string strPath = GetUniqueFilePath(FT, Path.GetFileNameWithoutExtension(strName), Path.GetExtension(strName));
                    att.Save(strPath);
                    // The link is relative to the page folder, with each path segment
                    // percent-escaped and the segments joined by '/'. With FL "out" and the file
                    // "out/Attachments/my file.pdf", the link is "Attachments/my%20file.pdf".
                    string strLink = string.Join("/", Array.ConvertAll(Path.GetRelativePath(FL, strPath).Split(Path.DirectorySeparatorChar), Uri.EscapeDataString));
                    links.Add(strLink);
                    names.Add(Path.GetFileName(strPath));

                    // The MIME part of this attachment (same order): its Content-ID for cid: links.
                    while (iPart < parts.Count)
                    {
                        MimeKit.MimeEntity part = parts[iPart++];
                        // The part name is taken from the MimePart FileName, then the disposition
                        // filename, then the Content-Type name. A part without any name compares
                        // as "attachment".
                        string strPartName = (part is MimeKit.MimePart mp ? mp.FileName : part.ContentDisposition?.FileName ?? part.ContentType.Name) ?? "";
                        // A match needs the same name and media type. Parts passed over while
                        // looking for a match are not revisited for later attachments.
                        if ((strPartName.Length > 0 ? strPartName : "attachment") == att.Name && part.ContentType.MimeType == att.ContentType.MediaType)
                        {
                            if (!string.IsNullOrEmpty(part.ContentId))
                            {
                                // Content-ID keys are case-insensitive; a repeated ID keeps the
                                // link of the later attachment.
                                cids[part.ContentId] = strLink;
                            }
                            break;
                        }
                    }
                }

                StringBuilder sb = new StringBuilder();
                sb.Append("<!DOCTYPE html>\n<html>\n<head>\n<meta charset=\"utf-8\">\n<title>").Append(WebUtility.HtmlEncode(strSubject)).Append("</title>\n</head>\n<body>\n");
                sb.Append("<table class=\"headers\">\n");
                // Header names and values are HTML-encoded, so an address such as "<a@b>" shows as
                // text rather than as a tag.
                foreach (KeyValuePair<string, string> line in GetHeaderLines(message))
                {
                    sb.Append("<tr><th style=\"text-align: left\">").Append(WebUtility.HtmlEncode(line.Key)).Append(":</th><td>").Append(WebUtility.HtmlEncode(line.Value)).Append("</td></tr>\n");
                }
                sb.Append("</table>\n<hr>\n<div class=\"body\">\n");
                // An HTML body goes in as markup after GetBodyInner removes scripts. A text body
                // is encoded and put in a pre-wrap block, which keeps its line breaks.
                if (message.IsBodyHtml)
                {
                    sb.Append(GetBodyInner(message.HtmlBody, cids));
                }
                else
                {
                    sb.Append("<pre style=\"white-space: pre-wrap\">").Append(WebUtility.HtmlEncode(message.Body)).Append("</pre>");
                }
                sb.Append("\n</div>\n");
                if (links.Count > 0)
                {
                    sb.Append("<hr>\n<p>Attachments:</p>\n<ul>\n");
                    for (int i = 0; i < links.Count; i++)
                    {
                        sb.Append("<li><a href=\"").Append(WebUtility.HtmlEncode(links[i])).Append("\">").Append(WebUtility.HtmlEncode(names[i])).Append("</a></li>\n");
                    }
                    sb.Append("</ul>\n");
                }
                sb.Append("</body>\n</html>\n");
                // Written as UTF-8 without a byte order mark, matching the charset declared in the
                // head.
                File.WriteAllText(strPage, sb.ToString(), new UTF8Encoding(false));
                return 0;
            }
            catch (Exception es)
            {
                string strError = string.Format("{0} exception caught", es);
                Log.WriteErrorLog(" " + strError + " in C1.SaveHtmlPage");
                return 1;
            }
        }

        /// <summary>
        /// The content of an HTML body's &lt;body&gt; element, without scripts, with cid: links
        /// pointing to the saved attachments.
        /// </summary>
        private string GetBodyInner(string strHtml, Dictionary<string, string> cids)
        {
            // With a body tag, the kept text runs from the end of that tag to the last "</body",
            // or to the end when there is no closing tag; "<html><body class=x>Hi</body></html>"
            // gives "Hi".
            Match open = Regex.Match(strHtml, "<body[^>]*>", RegexOptions.IgnoreCase);
            if (open.Success)
            {
                int iEnd = strHtml.LastIndexOf("</body", StringComparison.OrdinalIgnoreCase);
                int iStart = open.Index + open.Length;
                strHtml = strHtml.Substring(iStart, (iEnd >= iStart ? iEnd : strHtml.Length) - iStart);
            }
            else
            {
                // Without a body tag, the doctype, the whole head and the html tags are removed,
                // and everything else is kept.
                strHtml = Regex.Replace(strHtml, "<!DOCTYPE[^>]*>|<head[^>]*>.*?</head>|</?html[^>]*>", "", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            }
            // Script elements are removed with their contents. Singleline lets .*? span lines, and
            // the lazy match makes each removal end at its own closing tag.
            strHtml = Regex.Replace(strHtml, "<script[^>]*>.*?</script>", "", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            // "cid:img1%40x" is URL-decoded to "img1@x" and looked up; unknown IDs stay as they
            // are. The capture stops at a quote, whitespace, '>' or ')', so references inside
            // attributes and CSS url() both work.
            return Regex.Replace(strHtml, "cid:([^\"'\\s>)]+)", m =>
            {
                string strLink;
                return cids.TryGetValue(WebUtility.UrlDecode(m.Groups[1].Value), out strLink) ? strLink : m.Value;
            }, RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// CSV (12): one .csv per destination folder, named after that folder; the header row when
        /// the file is new, then a row per message. 0 written, 1 failed.
        /// </summary>
        public int AppendCsvRow(Aspose.Email.Mapi.MapiMessage oMapiMessage, Aspose.Email.MailMessage message, int iCount, string fName, int iNamingCon, int isDir, string strDestPath, int radioFlag)
        {
            try
            {
                Directory.CreateDirectory(strDestPath);
                // The trailing separator is trimmed first, so "C:\out\Inbox\" yields "Inbox". A
                // root path such as "C:\" yields "", and PRODUCTROOTDIR names the file instead.
                string strFolder = Path.GetFileName(Path.TrimEndingDirectorySeparator(strDestPath));
                string strCsv = Path.Combine(strDestPath, ToSafeName(strFolder.Length > 0 ? strFolder : ConstantsDll.PRODUCTROOTDIR) + ConstantsDll.SixThree);

                List<string> names = new List<string>();
                foreach (Aspose.Email.Attachment att in message.Attachments)
                {
                    names.Add(att.Name);
                }
                // The date uses the invariant culture, so the column reads the same on every
                // machine. DateTime.MinValue means there is no date and leaves the cell empty; a
                // null From also gives an empty cell.
                string strRow = CsvRow(
                    message.Date == DateTime.MinValue ? "" : message.Date.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
                    message.From != null ? message.From.ToString() : "",
                    message.To.ToString(),
                    message.CC.ToString(),
                    message.Subject,
                    message.Body,
                    string.Join(";", names));

                // The header row is written only when the file is new, and later calls just
                // append.
                if (!File.Exists(strCsv))
                {
                    // With a byte order mark, so that spreadsheets read the text as UTF-8.
                    File.WriteAllText(strCsv, CsvRow("Date", "From", "To", "Cc", "Subject", "Body", "Attachments"), new UTF8Encoding(true));
                }
                // Rows are appended without a byte order mark, so the only one stays at the start
                // of the file.
                File.AppendAllText(strCsv, strRow, new UTF8Encoding(false));
                return 0;
            }
            catch (Exception es)
            {
                string strError = string.Format("{0} exception caught", es);
                Log.WriteErrorLog(" " + strError + " in C1.AppendCsvRow");
                return 1;
            }
        }

        /// <summary>
        /// One CSV row: every field quoted, inner quotes doubled, ended with CRLF.
        /// </summary>
        public string CsvRow(params string[] fields)
        {
            // Each field is wrapped in szQuotes, and szQuotes inside a field is doubled, so a
            // field that contains szSep or szQuotes still reads as a single field. A null field
            // becomes an empty quoted field.
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < fields.Length; i++)
            {
                if (i > 0)
                {
                    sb.Append(ConstantsDll.szSep);
                }
                sb.Append(ConstantsDll.szQuotes).Append((fields[i] ?? "").Replace(ConstantsDll.szQuotes, ConstantsDll.szQuotes + ConstantsDll.szQuotes)).Append(ConstantsDll.szQuotes);
            }
            return sb.Append("\r\n").ToString();
        }

        /// <summary>
        /// Notes (11): one Lotus Notes DXL Memo per message (Subject, From, SendTo, CopyTo,
        /// PostedDate, Body), named by the naming convention. 0 written, 1 failed.
        /// </summary>
        public int SaveNotesDxl(Aspose.Email.Mapi.MapiMessage oMapiMessage, Aspose.Email.MailMessage message, int iCount, string fName, int iNamingCon, int isDir, string strDestPath, int radioFlag)
        {
            try
            {
                string strPath = GetUniqueFilePath(strDestPath, GetSavingName(message, iCount, fName, iNamingCon), ".dxl");
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Indent = true;
                settings.Encoding = new UTF8Encoding(false);
                using (XmlWriter xw = XmlWriter.Create(strPath, settings))
                {
                    // Every element is written in this one namespace, the same one WriteDxlItem
                    // uses.
                    const string ns = "http://www.lotus.com/dxl";
                    xw.WriteStartDocument();
                    xw.WriteStartElement("document", ns);
                    xw.WriteAttributeString("version", "8.5");
                    xw.WriteAttributeString("form", "Memo");
                    WriteDxlItem(xw, "Subject", new string[] { message.Subject });
                    WriteDxlItem(xw, "From", new string[] { message.From != null ? message.From.ToString() : "" });
                    WriteDxlItem(xw, "SendTo", message.To.ConvertAll(a => a.ToString()).ToArray());
                    WriteDxlItem(xw, "CopyTo", message.CC.ConvertAll(a => a.ToString()).ToArray());
                    // PostedDate is written only when the message has a date.
                    if (message.Date != DateTime.MinValue)
                    {
                        // The offset comes from the local time zone at the message's own date, so
                        // daylight saving time is taken into account. +02:00 gives "+02", +05:30
                        // gives "+0530" and -03:30 gives "-0330", following the stamp
                        // yyyyMMddTHHmmss,00.
                        TimeSpan offset = TimeZoneInfo.Local.GetUtcOffset(message.Date);
                        string strZone = (offset < TimeSpan.Zero ? "-" : "+") + offset.Duration().Hours.ToString("00") + (offset.Minutes != 0 ? offset.Duration().Minutes.ToString("00") : "");
                        xw.WriteStartElement("item", ns);
                        xw.WriteAttributeString("name", "PostedDate");
                        xw.WriteElementString("datetime", ns, message.Date.ToString("yyyyMMdd'T'HHmmss", CultureInfo.InvariantCulture) + ",00" + strZone);
                        xw.WriteEndElement();
                    }
                    xw.WriteStartElement("item", ns);
                    xw.WriteAttributeString("name", "Body");
                    xw.WriteStartElement("richtext", ns);
                    // CRLF is turned into LF and trailing newlines are dropped; each remaining
                    // line, including blank ones, becomes one par element.
                    foreach (string strLine in message.Body.Replace("\r\n", "\n").TrimEnd('\n').Split('\n'))
                    {
                        xw.WriteElementString("par", ns, XmlSafe(strLine));
                    }
                    // Closes richtext, then the Body item, then document.
                    xw.WriteEndElement();
                    xw.WriteEndElement();
                    xw.WriteEndElement();
                    xw.WriteEndDocument();
                }
                return 0;
            }
            catch (Exception es)
            {
                string strError = string.Format("{0} exception caught", es);
                Log.WriteErrorLog(" " + strError + " in C1.SaveNotesDxl");
                return 1;
            }
        }

        /// <summary>
        /// A DXL text item: one value as &lt;text&gt;, several as a &lt;textlist&gt;.
        /// </summary>
        private void WriteDxlItem(XmlWriter xw, string strName, string[] values)
        {
            const string ns = "http://www.lotus.com/dxl";
            xw.WriteStartElement("item", ns);
            xw.WriteAttributeString("name", strName);
            // One value gives a single text element, and three give a textlist of three text
            // elements. No values give one empty text element, so the item is never empty.
            if (values.Length > 1)
            {
                xw.WriteStartElement("textlist", ns);
            }
            foreach (string strValue in values.Length > 0 ? values : new string[] { "" })
            {
                xw.WriteElementString("text", ns, XmlSafe(strValue));
            }
            if (values.Length > 1)
            {
                xw.WriteEndElement();
            }
            xw.WriteEndElement();
        }

        /// <summary>
        /// The text without the characters that XML cannot hold.
        /// </summary>
        private string XmlSafe(string strText)
        {
            StringBuilder sb = new StringBuilder();
            // A null input gives "". Valid surrogate pairs are copied together, while a lone
            // surrogate or a control character such as U+0001 fails IsXmlChar and is dropped.
            for (int i = 0; i < (strText ?? "").Length; i++)
            {
                if (char.IsHighSurrogate(strText[i]) && i + 1 < strText.Length && char.IsLowSurrogate(strText[i + 1]))
                {
                    sb.Append(strText[i]).Append(strText[++i]);
                }
                else if (XmlConvert.IsXmlChar(strText[i]))
                {
                    sb.Append(strText[i]);
                }
            }
            return sb.ToString();
        }
    }
}
