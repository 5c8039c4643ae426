using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using W = DocumentFormat.OpenXml.Wordprocessing;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;

namespace EMLConverter
{
    /// <summary>
    /// The document converters of Class1: DOCX and DOC (SaveDocxOrDoc), PDF (SavePdf) and TXT (SaveTxt).
    /// Each writes the header block (GetHeaderLines) and the body text of one message.
    /// </summary>
    public partial class Class1
    {
        /// <summary>
        /// The families are tried in this order, and the first one found is used.
        /// </summary>
        private static readonly string[] PdfFontFamilies = new string[] { "DejaVu Sans", "Liberation Sans", "Noto Sans", "FreeSans", "Arial", "Helvetica" };
        /// <summary>
        /// This is set once by GetPdfFontFamily, and every later PDF reuses it.
        /// </summary>
        private static string strPdfFontFamily;

        /// <summary>
        /// DOCX (4, Word 2007) with DocumentFormat.OpenXml, or DOC (5, Word 2000) written as RTF:
        /// the header block, its names bold, then the body. 0 when written, 1 on failure.
        /// </summary>
        public int SaveDocxOrDoc(Aspose.Email.Mapi.MapiMessage oMapiMessage, Aspose.Email.MailMessage message, int iCount, string fName, int iNamingCon, int isDir, string strDestPath, int radioFlag, int iExportType)
        {
            try
            {
                string strName = GetSavingName(message, iCount, fName, iNamingCon);
                // Only 5 takes the RTF path; any other type writes DOCX.
                if (iExportType == 5)
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Append("{\\rtf1\\ansi\\ansicpg1252\\deff0\\uc1{\\fonttbl{\\f0\\fswiss\\fcharset0 Arial;}}\r\n");
                    sb.Append("{\\info{\\title ").Append(RtfText(message.Subject)).Append("}}\r\n");
                    // \fs is in half-points, so 20 gives 10 pt text.
                    sb.Append("\\viewkind4\\pard\\plain\\f0\\fs20\r\n");
                    foreach (KeyValuePair<string, string> kv in GetHeaderLines(message))
                    {
                        sb.Append("{\\b ").Append(RtfText(kv.Key + ":")).Append("} ").Append(RtfText(kv.Value)).Append("\\par\r\n");
                    }
                    sb.Append("\\par\r\n");
                    foreach (string strLine in GetBodyLines(message))
                    {
                        sb.Append(RtfText(strLine)).Append("\\par\r\n");
                    }
                    sb.Append("}\r\n");
                    File.WriteAllText(GetUniqueFilePath(strDestPath, strName, ".doc"), sb.ToString(), Encoding.ASCII);
                    return 0;
                }

                string strPath = GetUniqueFilePath(strDestPath, strName, ".docx");
                using (WordprocessingDocument doc = WordprocessingDocument.Create(strPath, WordprocessingDocumentType.Document))
                {
                    MainDocumentPart mainPart = doc.AddMainDocumentPart();
                    W.Body body = new W.Body();
                    foreach (KeyValuePair<string, string> kv in GetHeaderLines(message))
                    {
                        W.Run name = WordRun(kv.Key + ": ");
                        // Run properties must be the first child of a run, so they are prepended
                        // after WordRun has added the text.
                        name.PrependChild(new W.RunProperties(new W.Bold()));
                        body.Append(new W.Paragraph(name, WordRun(kv.Value)));
                    }
                    // An empty paragraph separates the header block from the body.
                    body.Append(new W.Paragraph());
                    foreach (string strLine in GetBodyLines(message))
                    {
                        body.Append(new W.Paragraph(WordRun(strLine)));
                    }
                    mainPart.Document = new W.Document(body);
                    mainPart.Document.Save();
                }
                return 0;
            }
            catch (Exception es)
            {
                string strError = string.Format("{0} exception caught", es);
                Log.WriteErrorLog(" " + strError + " in C1.SaveDocxOrDoc");
                return 1;
            }
        }

        /// <summary>
        /// PDF (7) with PdfSharpCore: the header block and the body wrapped over as many pages as
        /// needed. bEmbedAtt embeds each attachment as an attached file (/EmbeddedFiles); bSaveAtt
        /// saves each attachment into the folder "name_Attachments" beside the PDF. 0 written, 1 failure.
        /// </summary>
        public int SavePdf(Aspose.Email.Mapi.MapiMessage oMapiMessage, Aspose.Email.MailMessage message, int iCount, string fName, int iNamingCon, int isDir, string strDestPath, int radioFlag, bool bSaveAtt, bool bEmbedAtt)
        {
            try
            {
                string strPath = GetUniqueFilePath(strDestPath, GetSavingName(message, iCount, fName, iNamingCon), ".pdf");
                using (PdfDocument document = new PdfDocument())
                {
                    // This is written as the PDF's document title.
                    document.Info.Title = message.Subject;
                    PdfPager pager = new PdfPager(document, GetPdfFontFamily());
                    foreach (KeyValuePair<string, string> kv in GetHeaderLines(message))
                    {
                        pager.Write(kv.Key + ": ", kv.Value);
                    }
                    // An empty name means no indent, and empty text still wraps to one empty line,
                    // so this leaves one blank line.
                    pager.Write("", "");
                    foreach (string strLine in GetBodyLines(message))
                    {
                        // A null name leaves body lines unindented, so they use the full width.
                        pager.Write(null, strLine);
                    }
                    // Close disposes the last page's graphics before the document is changed
                    // further and saved.
                    pager.Close();
                    // The file objects must be added before Save, because only objects present at
                    // that point are written.
                    if (bEmbedAtt && message.Attachments.Count > 0)
                    {
                        EmbedAttachments(document, message);
                    }
                    document.Save(strPath);
                }

                if (bSaveAtt && message.Attachments.Count > 0)
                {
                    // The folder name comes from the PDF's final name, for example Report.pdf
                    // gives Report_Attachments.
                    string strAttDir = Path.Combine(Path.GetDirectoryName(strPath), Path.GetFileNameWithoutExtension(strPath) + "_Attachments");
                    Directory.CreateDirectory(strAttDir);
                    foreach (Aspose.Email.Attachment att in message.Attachments)
                    {
                        string strAttName = ToSafeName(att.Name);
                        att.Save(GetUniqueFilePath(strAttDir, Path.GetFileNameWithoutExtension(strAttName), Path.GetExtension(strAttName)));
                    }
                }
                return 0;
            }
            catch (Exception es)
            {
                string strError = string.Format("{0} exception caught", es);
                Log.WriteErrorLog(" " + strError + " in C1.SavePdf");
                return 1;
            }
        }

        /// <summary>
        /// TXT (13): the header block lines, a blank line, then the plain body, in UTF-8. 0/1.
        /// </summary>
        public int SaveTxt(Aspose.Email.Mapi.MapiMessage oMapiMessage, Aspose.Email.MailMessage message, int iCount, string fName, int iNamingCon, int isDir, string strDestPath, int radioFlag)
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                foreach (KeyValuePair<string, string> kv in GetHeaderLines(message))
                {
                    sb.Append(kv.Key).Append(": ").Append(kv.Value).Append('\n');
                }
                sb.Append('\n');
                sb.Append(string.Join("\n", GetBodyLines(message))).Append('\n');
                File.WriteAllText(GetUniqueFilePath(strDestPath, GetSavingName(message, iCount, fName, iNamingCon), ".txt"), sb.ToString(), new UTF8Encoding(false));
                return 0;
            }
            catch (Exception es)
            {
                string strError = string.Format("{0} exception caught", es);
                Log.WriteErrorLog(" " + strError + " in C1.SaveTxt");
                return 1;
            }
        }

        /// <summary>
        /// The body text (the text form of an HTML-only message) as its lines.
        /// </summary>
        private string[] GetBodyLines(Aspose.Email.MailMessage message)
        {
            // A null body counts as empty. CRLF and lone CR become LF, and trailing newlines are
            // dropped, so "a\r\nb\r\n" gives ["a", "b"] and an empty body gives one empty line.
            return (message.Body ?? "").Replace("\r\n", "\n").Replace('\r', '\n').TrimEnd('\n').Split('\n');
        }

        /// <summary>
        /// A Word run of the text, its tabs as tab characters.
        /// </summary>
        private static W.Run WordRun(string strText)
        {
            W.Run run = new W.Run();
            // Invalid XML characters are removed first. Each tab becomes a TabChar, so "a\tb"
            // gives Text a, Tab, Text b, and empty pieces add no Text element.
            string[] parts = XmlText(strText).Split('\t');
            for (int i = 0; i < parts.Length; i++)
            {
                if (i > 0)
                {
                    run.Append(new W.TabChar());
                }
                if (parts[i].Length > 0)
                {
                    // Preserve keeps leading, trailing and repeated spaces, which Word would
                    // otherwise collapse.
                    run.Append(new W.Text(parts[i]) { Space = SpaceProcessingModeValues.Preserve });
                }
            }
            return run;
        }

        /// <summary>
        /// The text without the characters that XML cannot hold.
        /// </summary>
        private static string XmlText(string strText)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < strText.Length; i++)
            {
                char c = strText[i];
                // IsXmlChar rejects every surrogate on its own, so a valid pair is copied as a
                // unit here and a lone surrogate is dropped.
                if (char.IsHighSurrogate(c) && i + 1 < strText.Length && char.IsLowSurrogate(strText[i + 1]))
                {
                    sb.Append(c).Append(strText[++i]);
                }
                else if (XmlConvert.IsXmlChar(c))
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// The text as RTF: \ { } escaped, a tab as \tab, non-ASCII as \uN? (UTF-16 units), each
        /// run of those in a group so that no reader skips the text after it.
        /// </summary>
        private static string RtfText(string strText)
        {
            StringBuilder sb = new StringBuilder();
            bool bGroup = false;
            // Control characters below space, other than tab, are dropped, which includes CR and
            // LF.
            foreach (char c in strText)
            {
                if (c > 127 && !bGroup)
                {
                    sb.Append('{');
                    bGroup = true;
                }
                else if (c <= 127 && bGroup)
                {
                    sb.Append('}');
                    bGroup = false;
                }
                if (c > 127)
                {
                    sb.Append("\\u").Append((short)c).Append('?');
                }
                else if (c == '\\' || c == '{' || c == '}')
                {
                    sb.Append('\\').Append(c);
                }
                else if (c == '\t')
                {
                    sb.Append("\\tab ");
                }
                else if (c >= ' ')
                {
                    sb.Append(c);
                }
            }
            if (bGroup)
            {
                sb.Append('}');
            }
            return sb.ToString();
        }

        /// <summary>
        /// The first family of PdfFontFamilies that the system's font folders hold; else the first
        /// one, which the font resolver replaces with a font it has.
        /// </summary>
        private static string GetPdfFontFamily()
        {
            // The lookup runs once; later calls return the cached family.
            if (strPdfFontFamily == null)
            {
                string strFamily = PdfFontFamilies[0];
                foreach (string strName in PdfFontFamilies)
                {
                    XFont font = new XFont(strName, 10, XFontStyle.Regular, new XPdfFontOptions(PdfFontEncoding.Unicode));
                    // A family counts as present only when the created font keeps the requested
                    // name, compared without case.
                    if (string.Equals(font.FontFamily.Name, strName, StringComparison.OrdinalIgnoreCase))
                    {
                        strFamily = strName;
                        break;
                    }
                }
                strPdfFontFamily = strFamily;
            }
            return strPdfFontFamily;
        }

        /// <summary>
        /// Adds each attachment of the message to the PDF as an attached file: an /EmbeddedFile
        /// stream, its /Filespec, and the catalog's /Names /EmbeddedFiles name tree.
        /// </summary>
        private void EmbedAttachments(PdfDocument document, Aspose.Email.MailMessage message)
        {
            // A name tree lists its keys in sorted order, so the specs are kept in ordinal order.
            SortedDictionary<string, PdfDictionary> specs = new SortedDictionary<string, PdfDictionary>(StringComparer.Ordinal);
            foreach (Aspose.Email.Attachment att in message.Attachments)
            {
                MemoryStream ms = new MemoryStream();
                Stream content = att.ContentStream;
                // A seekable stream is rewound so the copy starts at the first byte even after an
                // earlier read.
                if (content.CanSeek)
                {
                    content.Position = 0;
                }
                content.CopyTo(ms);
                byte[] data = ms.ToArray();

                PdfDictionary file = new PdfDictionary(document);
                file.Elements.SetName("/Type", "/EmbeddedFile");
                PdfDictionary param = new PdfDictionary(document);
                param.Elements.SetInteger("/Size", data.Length);
                file.Elements["/Params"] = param;
                file.CreateStream(data);
                // Adding it as an indirect object lets /EF refer to it.
                document.Internals.AddObject(file);

                string strKey = att.Name;
                // Duplicate names get a suffix. Three attachments named a.txt become a.txt,
                // a_1.txt and a_2.txt.
                for (int i = 1; specs.ContainsKey(strKey); i++)
                {
                    strKey = Path.GetFileNameWithoutExtension(att.Name) + "_" + i + Path.GetExtension(att.Name);
                }
                PdfDictionary ef = new PdfDictionary(document);
                ef.Elements.SetReference("/F", file);
                PdfDictionary spec = new PdfDictionary(document);
                spec.Elements.SetName("/Type", "/Filespec");
                spec.Elements["/F"] = PdfText(strKey);
                // /F and /UF hold the same name; /UF is the Unicode file name.
                spec.Elements["/UF"] = PdfText(strKey);
                spec.Elements["/EF"] = ef;
                document.Internals.AddObject(spec);
                specs[strKey] = spec;
            }

            PdfArray names = new PdfArray(document);
            foreach (KeyValuePair<string, PdfDictionary> kv in specs)
            {
                names.Elements.Add(PdfText(kv.Key));
                names.Elements.Add(PdfSharpCore.Pdf.Advanced.PdfInternals.GetReference(kv.Value));
            }
            PdfDictionary tree = new PdfDictionary(document);
            tree.Elements["/Names"] = names;
            // An existing /Names dictionary is reused, so other name trees in it stay; only
            // /EmbeddedFiles is replaced.
            PdfDictionary catalogNames = document.Internals.Catalog.Elements.GetDictionary("/Names");
            if (catalogNames == null)
            {
                catalogNames = new PdfDictionary(document);
                document.Internals.Catalog.Elements["/Names"] = catalogNames;
            }
            catalogNames.Elements["/EmbeddedFiles"] = tree;
            // This makes viewers open with the attachments panel shown.
            document.PageMode = PdfPageMode.UseAttachments;
        }

        /// <summary>
        /// A PDF text string: plain for ASCII, UTF-16 otherwise.
        /// </summary>
        private static PdfString PdfText(string strText)
        {
            foreach (char c in strText)
            {
                // Any character above 126, including DEL, makes the whole string UTF-16.
                if (c > 126)
                {
                    return new PdfString(strText, PdfStringEncoding.Unicode);
                }
            }
            return new PdfString(strText);
        }

        /// <summary>
        /// Writes lines of text down A4 pages, wrapping them at the margin and starting a new page
        /// when one is full.
        /// </summary>
        private class PdfPager
        {
            /// <summary>
            /// The margin is in points on every side. On A4 (595 × 842 pt) this gives a text width
            /// of about 495 and a bottom of about 792.
            /// </summary>
            private const double Margin = 50;
            private PdfDocument document;
            private XGraphics gfx;
            private XFont font;
            private XFont boldFont;
            private double y;
            private double width;
            private double bottom;

            public PdfPager(PdfDocument doc, string strFamily)
            {
                document = doc;
                XPdfFontOptions options = new XPdfFontOptions(PdfFontEncoding.Unicode);
                font = new XFont(strFamily, 10, XFontStyle.Regular, options);
                boldFont = new XFont(strFamily, 10, XFontStyle.Bold, options);
                NewPage();
            }

            private void NewPage()
            {
                // Only one XGraphics is open at a time, so the previous page's graphics are
                // disposed here.
                if (gfx != null)
                {
                    gfx.Dispose();
                }
                PdfPage page = document.AddPage();
                page.Size = PdfSharpCore.PageSize.A4;
                gfx = XGraphics.FromPdfPage(page);
                width = page.Width.Point - 2 * Margin;
                bottom = page.Height.Point - Margin;
                y = Margin;
            }

            /// <summary>
            /// One line: the bold name (none for a body line) and the text, wrapped beside it.
            /// </summary>
            public void Write(string strName, string strText)
            {
                double indent = 0;
                if (!string.IsNullOrEmpty(strName))
                {
                    // Wrapped lines of the value start at this indent, so they align under the
                    // first value line.
                    indent = gfx.MeasureString(strName, boldFont).Width;
                }
                List<string> lines = Wrap(Clean(strText), width - indent);
                for (int i = 0; i < lines.Count; i++)
                {
                    // The page check comes before each line, so a long value can continue on the
                    // next page; if its first line moves, the name moves with it.
                    if (y + font.GetHeight() > bottom)
                    {
                        NewPage();
                    }
                    if (i == 0 && indent > 0)
                    {
                        gfx.DrawString(strName, boldFont, XBrushes.Black, new XRect(Margin, y, indent, font.GetHeight()), XStringFormats.TopLeft);
                    }
                    if (lines[i].Length > 0)
                    {
                        gfx.DrawString(lines[i], font, XBrushes.Black, new XRect(Margin + indent, y, width - indent, font.GetHeight()), XStringFormats.TopLeft);
                    }
                    // Both fonts are 10 pt, so the regular font's height sets the line pitch.
                    y += font.GetHeight();
                }
            }

            public void Close()
            {
                gfx.Dispose();
            }

            private static string Clean(string strText)
            {
                StringBuilder sb = new StringBuilder();
                // Each tab becomes four spaces, and other control characters are removed before
                // measuring.
                foreach (char c in strText.Replace("\t", "    "))
                {
                    if (c >= ' ')
                    {
                        sb.Append(c);
                    }
                }
                return sb.ToString();
            }

            /// <summary>
            /// The text broken into lines no wider than maxWidth, at spaces where it can.
            /// </summary>
            private List<string> Wrap(string strText, double maxWidth)
            {
                List<string> lines = new List<string>();
                string strCur = "";
                foreach (string strWord in strText.Split(' '))
                {
                    // Splitting on single spaces gives empty words for repeated spaces, and
                    // joining them puts those spaces back.
                    string strTry = strCur.Length == 0 ? strWord : strCur + " " + strWord;
                    if (gfx.MeasureString(strTry, font).Width <= maxWidth)
                    {
                        strCur = strTry;
                        continue;
                    }
                    if (strCur.Length > 0)
                    {
                        lines.Add(strCur);
                    }
                    strCur = strWord;
                    // A word wider than the line is cut into pieces, each at least one character,
                    // so the loop ends even when one character is too wide. The rest stays in
                    // strCur so that later words can join it.
                    while (strCur.Length > 1 && gfx.MeasureString(strCur, font).Width > maxWidth)
                    {
                        int n = 1;
                        while (n < strCur.Length - 1 && gfx.MeasureString(strCur.Substring(0, n + 1), font).Width <= maxWidth)
                        {
                            n++;
                        }
                        // A piece never ends on a high surrogate, which would split a pair across
                        // lines.
                        if (n > 1 && char.IsHighSurrogate(strCur[n - 1]))
                        {
                            n--;
                        }
                        lines.Add(strCur.Substring(0, n));
                        strCur = strCur.Substring(n);
                    }
                }
                // The last line is always added, so empty text still gives one line.
                lines.Add(strCur);
                return lines;
            }
        }
    }
}
