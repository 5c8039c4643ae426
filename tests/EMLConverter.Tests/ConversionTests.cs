/*
 * Runs the application through scripted sessions for each export format, then opens what it wrote
 * with a reader suited to that format. The readers are MimeKit for EML, EMLX and mbox, the zip
 * entry for DOCX, pdftotext for PDF, TextFieldParser for CSV and XDocument for DXL. Each test owns
 * an AppRunner in a using block. Convert is given a format, an input folder and extra option
 * commands, while Run is given raw commands; both return the printed session text that the
 * assertions search.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Xunit;

namespace EMLConverter.Tests
{
    /// <summary>
    /// Each export format, run as a user does, with the written files read back.
    /// </summary>
    public class ConversionTests
    {
        /// <summary>
        /// Counts the messages in an mbox file by letting MimeKit's parser read one message at a
        /// time until the stream ends. An empty file gives 0, and body lines escaped as &gt;From do
        /// not start a new message.
        /// </summary>
        private static int CountMbox(string path)
        {
            using (var stream = File.OpenRead(path))
            {
                var parser = new MimeKit.MimeParser(stream, MimeKit.MimeFormat.Mbox);
                int count = 0;
                while (!parser.IsEndOfStream)
                {
                    parser.ParseMessage();
                    count++;
                }
                return count;
            }
        }

        [Fact]
        public void EmlKeepsEachMessageSkipsTheEmptyFileAndLogsTheRun()
        {
            using (var app = new AppRunner())
            {
                // Original Name keeps the source file names, which is why plain.eml and att.eml
                // can be opened by name below. Other tests match the generated names with a _*
                // pattern.
                string output = app.Convert("EML", app.Samples(), "choose PopupNameCon Original Name");
                string result = Path.Combine(app.Output(), "in");

                // Each report line gives an index, the folder and then counts. The root sample
                // folder holds four .eml files, one of them empty, so three are saved; its sub
                // folder has one.
                Assert.Contains("0: in | 4 | 3 | 0 | completed", output);
                Assert.Contains("1: in/sub | 1 | 1 | 0 | completed", output);
                // The subject carries non-ASCII letters, quotes and a comma, so this shows it
                // comes out of the EML writer unchanged.
                Assert.Equal("Grüße \"quoted\", comma", MimeKit.MimeMessage.Load(Path.Combine(result, "plain.eml")).Subject);
                Assert.Equal("notes.txt", MimeKit.MimeMessage.Load(Path.Combine(result, "att.eml")).Attachments.Single().ContentDisposition.FileName);
                Assert.True(File.Exists(Path.Combine(result, "sub", "from.eml")));
                string log = File.ReadAllText(Path.Combine(app.Desktop, "EMLConverter", "EMLConverterReport", "SavingLog.txt"));
                // The total adds up both folders: 3 + 1 saved out of 4 + 1 found gives 4/5.
                Assert.Contains("Total files saved : 4/5", log);
                Assert.Contains("Conversion completed", log);
                // A second session on the same desktop finds the log written by the conversion,
                // and clicking Log hands its path to the opener.
                Assert.Contains("OPEN-FILE " + Path.Combine(app.Desktop, "EMLConverter", "EMLConverterReport", "SavingLog.txt"), app.Run("click Log", "quit", "1001"));
            }
        }

        [Fact]
        public void TheDesktopOpenerGetsTheButtonAddressTheReportAndTheResultFolder()
        {
            using (var app = new AppRunner())
            {
                // The script clicks Get Support, converts the samples to TXT, clicks StopButton
                // and quits. Every opener call is echoed as an OPEN-URL or OPEN-FILE line, and \r
                // is removed so the "\n" endings below match on any platform.
                string output = app.Run("click Get Support", "click Tab1AddFolder", app.Samples(), "click NextButton", "wait NextButton", "click NextButton",
                    "choose PopupExportType TXT", "click NextButton", "wait", "1000", "", "click StopButton", "quit", "1001").Replace("\r", "");
                string report = Path.Combine(app.Desktop, "EMLConverter", "EMLConverterReport");

                Assert.Contains("OPEN-URL " + ConstantsDll.SUPPORTURL + "\n", output);
                // Splitting on the full line yields one more piece than there are matches, so
                // Length - 1 == 2 means the log was opened exactly twice in this session.
                Assert.Equal(2, output.Split("OPEN-FILE " + Path.Combine(report, "SavingLog.txt") + "\n").Length - 1);
                Assert.Contains("OPEN-FILE " + app.Output() + "\n", output);
                // A run with no failures leaves no ErrorLog.txt beside the saving log.
                Assert.False(File.Exists(Path.Combine(report, "ErrorLog.txt")));
            }
        }

        [Fact]
        public void EmlxHoldsTheByteCountTheMessageAndThePlist()
        {
            using (var app = new AppRunner())
            {
                app.Convert("EMLX", app.Samples());
                // Output names add a suffix after the subject, hence the _* pattern, with Single
                // insisting on exactly one match.
                byte[] data = File.ReadAllBytes(Directory.GetFiles(Path.Combine(app.Output(), "in"), "With attachment_*.emlx").Single());
                // EMLX starts with a decimal byte count on its own line. For example, a header
                // "1234\n" puts newline at 4, the message at bytes 5 to 1238 and the plist from
                // byte 1239 to the end.
                int newline = Array.IndexOf(data, (byte)'\n');
                int length = int.Parse(Encoding.ASCII.GetString(data, 0, newline).Trim());
                var message = MimeKit.MimeMessage.Load(new MemoryStream(data, newline + 1, length));

                Assert.Equal("With attachment", message.Subject);
                // What follows the counted bytes must be the plist trailer, ending with its
                // closing tag and a newline.
                Assert.EndsWith("</plist>\n", Encoding.UTF8.GetString(data, newline + 1 + length, data.Length - newline - 1 - length));
            }
        }

        [Fact]
        public void MsgIsAnOutlookFileOfTheMessage()
        {
            using (var app = new AppRunner())
            {
                app.Convert("MSG", app.Samples());
                byte[] data = File.ReadAllBytes(Directory.GetFiles(Path.Combine(app.Output(), "in"), "With attachment_*.msg").Single());

                // The first four bytes are compared with a fixed file signature. The subject and
                // attachment name are then looked for as UTF-16 text anywhere in the file.
                Assert.Equal(new byte[] { 0xD0, 0xCF, 0x11, 0xE0 }, data.Take(4).ToArray());
                Assert.Contains("With attachment", Encoding.Unicode.GetString(data));
                Assert.Contains("notes.txt", Encoding.Unicode.GetString(data));
            }
        }

        [Fact]
        public void TheRadioWritesBesideTheSource()
        {
            using (var app = new AppRunner())
            {
                string dir = app.Samples();
                // With Tab3Box2Radio the output goes into each source folder, sub included, so the
                // files are looked for beside the samples.
                app.Convert("EML", dir, "click Tab3Box2Radio");

                Assert.Single(Directory.GetFiles(dir, "With attachment_*.eml"));
                Assert.Single(Directory.GetFiles(Path.Combine(dir, "sub"), "From line_*.eml"));
            }
        }

        [Fact]
        public void TheDemoStopsAfter25Messages()
        {
            using (var app = new AppRunner())
            {
                string dir = Path.Combine(app.Home, "many");
                // Thirty messages are five more than the demo's 25, so the count below shows the
                // run stopped early instead of converting all of them.
                for (int i = 0; i < 30; i++)
                {
                    app.Eml(dir, i + ".eml", "Message " + i);
                }
                string output = app.Convert("EML", dir, "choose PopupNameCon Original Name");

                Assert.Equal(25, Directory.GetFiles(Path.Combine(app.Output(), "many")).Length);
                // The session prints the demo notice followed by the ThirteenOne text.
                Assert.Contains("Demo Version | " + ConstantsDll.ThirteenOne, output);
            }
        }

        [Fact]
        public void DocxHasTheHeaderAndBodyAndExcludeCcLeavesCcOut()
        {
            using (var app = new AppRunner())
            {
                // ECCheck leaves the Cc field out of the document; the assertions below see it
                // missing while the other header fields remain.
                app.Convert("DOCX", app.Samples(), "click ECCheck");
                string file = Directory.GetFiles(Path.Combine(app.Output(), "in"), "Grüße*.docx").Single();
                string xml;
                // A DOCX is a zip package whose body lives in word/document.xml. It is read as raw
                // XML so plain Contains checks find the text.
                using (var zip = ZipFile.OpenRead(file))
                using (var reader = new StreamReader(zip.GetEntry("word/document.xml").Open()))
                {
                    xml = reader.ReadToEnd();
                }

                Assert.Contains("Subject", xml);
                Assert.Contains("alice@example.com", xml);
                Assert.Contains("Plain body text.", xml);
                Assert.DoesNotContain("carol@example.com", xml);
            }
        }

        [Fact]
        public void DocIsRtfWithTheHeaderAndBody()
        {
            using (var app = new AppRunner())
            {
                app.Convert("DOC", app.Samples());
                // The DOC output is RTF text, so it is read as a string and must start with the
                // RTF header.
                string rtf = File.ReadAllText(Directory.GetFiles(Path.Combine(app.Output(), "in"), "Html only_*.doc").Single());

                Assert.StartsWith("{\\rtf1", rtf);
                Assert.Contains("carol@example.com", rtf);
                Assert.Contains("Html body text", rtf);
            }
        }

        [Fact]
        public void PdfHasTheTextAndEmbedsAndSavesTheAttachments()
        {
            using (var app = new AppRunner())
            {
                // Tab3PdfAtt embeds the attachments in the PDF, and Tab3PdfSaveAtt also writes
                // them to disk near it.
                app.Convert("PDF", app.Samples(), "click Tab3PdfAtt", "click Tab3PdfSaveAtt");
                string file = Directory.GetFiles(Path.Combine(app.Output(), "in"), "With attachment_*.pdf").Single();
                // pdftotext must be on the PATH, and "-" sends its text to standard output. That
                // output is read to the end before WaitForExit, so a full pipe cannot stall the
                // child process.
                var info = new ProcessStartInfo("pdftotext", "\"" + file + "\" -") { RedirectStandardOutput = true };
                string text;
                using (var process = Process.Start(info))
                {
                    text = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                }

                Assert.Contains("With attachment", text);
                Assert.Contains("See the file.", text);
                // Latin1 maps every byte to exactly one char, so the raw PDF can be searched for
                // the embedded-files name.
                Assert.Contains("/EmbeddedFiles", Encoding.Latin1.GetString(File.ReadAllBytes(file)));
                // The saved copy may sit in a subfolder, hence the recursive search.
                Assert.Equal("attached notes", File.ReadAllText(Directory.GetFiles(Path.GetDirectoryName(file), "notes.txt", SearchOption.AllDirectories).Single()).Trim());
            }
        }

        [Fact]
        public void TxtHasTheHeaderBlockWithTheMessageId()
        {
            using (var app = new AppRunner())
            {
                // Tab3PdfMID adds a Message-ID line to the header block. Only its label is
                // checked, not its value.
                app.Convert("TXT", app.Samples(), "click Tab3PdfMID");
                string text = File.ReadAllText(Directory.GetFiles(Path.Combine(app.Output(), "in"), "With attachment_*.txt").Single());

                Assert.Contains("Cc: carol@example.com", text);
                Assert.Contains("Subject: With attachment", text);
                Assert.Contains("Message-ID: ", text);
                Assert.Contains("See the file.", text);
            }
        }

        [Fact]
        public void HtmlPagesLinkTheSavedAttachments()
        {
            using (var app = new AppRunner())
            {
                app.Convert("HTML", app.Samples());
                string result = Path.Combine(app.Output(), "in");
                // HTML pages are named by subject with no suffix, and the attachments go into an
                // Attachments folder beside them.
                string page = File.ReadAllText(Path.Combine(result, "With attachment.html"));

                Assert.Contains("notes.txt", page);
                Assert.True(File.Exists(Path.Combine(result, "Attachments", "notes.txt")));
                Assert.Contains("<b>body</b>", File.ReadAllText(Path.Combine(result, "Html only.html")));
                // The Gr* pattern keeps the non-ASCII subject out of the search. The matching
                // pages are joined and must show the quotes escaped as &quot;.
                Assert.Contains("&quot;quoted&quot;", string.Concat(Directory.GetFiles(result, "Gr*.html").Select(File.ReadAllText)));
            }
        }

        [Fact]
        public void CsvHasARowPerMessageWithQuotedFields()
        {
            using (var app = new AppRunner())
            {
                app.Convert("CSV", app.Samples());
                var rows = new System.Collections.Generic.List<string[]>();
                // Each folder gets one CSV named after it. TextFieldParser undoes the quoting,
                // including embedded commas and doubled quotes.
                using (var parser = new Microsoft.VisualBasic.FileIO.TextFieldParser(Path.Combine(app.Output(), "in", "in.csv")))
                {
                    parser.SetDelimiters(",");
                    parser.HasFieldsEnclosedInQuotes = true;
                    while (!parser.EndOfData)
                    {
                        rows.Add(parser.ReadFields());
                    }
                }

                // Four rows are the header plus the three messages saved from the root folder.
                // Column 4 holds the subject, 5 the body and 6 the attachment names.
                Assert.Equal(4, rows.Count);
                Assert.Equal("Subject", rows[0][4]);
                Assert.Contains(rows, row => row[4] == "Grüße \"quoted\", comma" && row[5].Contains("Plain body text."));
                Assert.Contains(rows, row => row[6] == "notes.txt");
            }
        }

        [Fact]
        public void NotesWritesADxlMemoPerMessage()
        {
            using (var app = new AppRunner())
            {
                app.Convert("Notes", app.Samples());
                XDocument dxl = XDocument.Load(Directory.GetFiles(Path.Combine(app.Output(), "in"), "With attachment_*.dxl").Single());
                // DXL items are in this namespace, so the element lookups must use it, while the
                // root's form attribute carries none.
                XNamespace ns = "http://www.lotus.com/dxl";

                Assert.Equal("Memo", dxl.Root.Attribute("form").Value);
                Assert.Equal("With attachment", dxl.Root.Elements(ns + "item").Single(i => i.Attribute("name").Value == "Subject").Value);
                Assert.Contains("bob@example.com", dxl.Root.Elements(ns + "item").Single(i => i.Attribute("name").Value == "SendTo").Value);
            }
        }

        [Fact]
        public void MboxWritesAnMboxrdFilePerItem()
        {
            using (var app = new AppRunner())
            {
                app.Convert("MBOX", app.Samples());
                string result = Path.Combine(app.Output(), "in");

                // The root folder's three messages go into in.mbox, and sub gets its own sub.mbox
                // inside a sub folder.
                Assert.Equal(3, CountMbox(Path.Combine(result, "in.mbox")));
                Assert.Equal(1, CountMbox(Path.Combine(result, "sub", "sub.mbox")));
                // In mboxrd, a body line beginning with From is written with a leading >, so
                // readers do not take it as the start of a new message.
                Assert.Contains("\n>From the start", File.ReadAllText(Path.Combine(result, "sub", "sub.mbox")));
            }
        }

        [Fact]
        public void ThunderbirdNeedsAProfileAndFillsItsLocalFolders()
        {
            using (var app = new AppRunner())
            {
                string dir = app.Samples();
                // Before any profile exists, choosing Thunderbird shows the help text and leaves
                // the destination empty.
                string output = app.Run("click Tab1AddFolder", dir, "click NextButton", "wait NextButton", "click NextButton", "choose PopupExportType Thunderbird", "", "show DestPathField", "quit", "1001");
                Assert.Contains(ConstantsDll.TAB3_TB_HELP_TEXT, output);
                Assert.Contains("DestPathField: text=\"\"", output);

                // Creating a default-release profile under the test home gives the converter a
                // Local Folders to fill.
                string local = Path.Combine(app.Home, "Library", "Thunderbird", "Profiles", "x1.default-release", "Mail", "Local Folders");
                Directory.CreateDirectory(local);
                app.Convert("Thunderbird", dir);
                // Each mbox file sits beside a same-named .sbd folder holding its children.
                // Substring strips the four characters of ".sbd" to find the file.
                string sbd = Directory.GetDirectories(local, "EMLConverter_*.sbd").Single();

                Assert.True(File.Exists(sbd.Substring(0, sbd.Length - 4)));
                Assert.Equal(3, CountMbox(Path.Combine(sbd, "in")));
                // The nesting repeats: sub is an mbox file inside in.sbd.
                Assert.Equal(1, CountMbox(Path.Combine(sbd, "in.sbd", "sub")));

                // x/a.sbd and x/a's subfolder b need the same place, so one of them gets no mbox:
                // it is reported and left out, and the folders after it are still converted.
                string x = Path.Combine(app.Home, "x");
                app.Eml(Path.Combine(x, "a", "b"), "b.eml", "B");
                app.Eml(Path.Combine(x, "a.sbd"), "s.eml", "S");
                app.Eml(Path.Combine(app.Home, "y"), "y.eml", "Y");
                output = app.Run("click Tab1AddFolder", x + "|" + Path.Combine(app.Home, "y"), "click NextButton", "wait NextButton", "click NextButton",
                    "choose PopupExportType Thunderbird", "click NextButton", "wait", "", "wait", "1001", "", "quit", "1001");
                // The colliding folder reports the mbox error together with the ThirteenSeven
                // text.
                Assert.Contains("Error in creating mbox file.", output);
                Assert.Contains(ConstantsDll.ThirteenSeven, output);
                // y is searched for anywhere under Local Folders and must hold its one message.
                Assert.Equal(1, CountMbox(Directory.GetFiles(local, "y", SearchOption.AllDirectories).Single()));
            }
        }

        [Fact]
        public void PstHoldsEveryFolderAndMessage()
        {
            using (var app = new AppRunner())
            {
                string dir = app.Samples();
                string single = app.Eml(Path.Combine(app.Home, "single"), "one.eml", "Single file");
                app.Run("click Tab1AddFolder", dir, "click Tab1AddFiles", single, "click NextButton", "wait NextButton", "click NextButton", "choose PopupExportType PST",
                    "click NextButton", "wait", "1001", "", "quit", "1001");
                // The PST output is read as Latin1 lines that list folders and messages by label.
                string[] lines = File.ReadAllLines(Directory.GetFiles(app.Output(), "*_EMLConverter.pst").Single(), Encoding.Latin1);

                Assert.Contains("Folder: /in", lines);
                Assert.Contains("Folder: /in/sub", lines);
                Assert.Contains("Folder: /single", lines);
                // Five messages: three from the root folder, one from sub and the single added
                // file.
                Assert.Equal(5, lines.Count(line => line.StartsWith("Message: ")));
            }
        }
    }
}
