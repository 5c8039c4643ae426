/*
 * Tests Class1's helpers directly, without starting the program: saved-file naming styles, the
 * mapping between export titles and numbers, and .eml counting in a folder. Tests that need files
 * create them under an AppRunner's temporary HOME, which is deleted when the using block ends.
 */
using System.IO;
using Xunit;

namespace EMLConverter.Tests
{
    /// <summary>
    /// The rules of Class1 that the converters rest on.
    /// </summary>
    public class Class1Tests
    {
        /// <summary>
        /// xUnit builds a new test class instance for each test, so no state in this field carries
        /// between tests.
        /// </summary>
        private readonly Class1 c1 = new Class1();

        [Fact]
        public void NamingConventionsFollowThePopupOrderAndGiveSafeUniqueNames()
        {
            using (var app = new AppRunner())
            {
                string file = app.Eml(app.Home, "orig.eml", "Plan: A/B *final*");
                var message = Aspose.Email.MailMessage.Load(file);
                // Expected dates are formatted from the loaded message's Date rather than written
                // out, so they match whatever time the library reports.
                string day = message.Date.ToString("dd-MM-yyyy");
                string iso = message.Date.ToString("yyyy-MM-dd");

                // ':', '/' and '*' each become '_', so "Plan: A/B *final*" becomes "Plan_ A_B
                // _final_", and style 0 then adds '_' and the dd-MM-yyyy date.
                Assert.Equal("Plan_ A_B _final__" + day, c1.GetSavingName(message, 4, "orig", 0));
                Assert.Equal("alice@example.com_Plan_ A_B _final__" + iso, c1.GetSavingName(message, 4, "orig", 1));
                Assert.Equal(message.Date.ToString("yyyy-MM-dd HH-mm-ss") + "_alice@example.com_Plan_ A_B _final_", c1.GetSavingName(message, 4, "orig", 4));
                Assert.Equal(message.Date.ToString("MM-dd-yyyy") + "_Plan_ A_B _final__alice@example.com", c1.GetSavingName(message, 4, "orig", 7));
                Assert.Equal("5", c1.GetSavingName(message, 4, "orig", 9));
                Assert.Equal("orig", c1.GetSavingName(message, 4, "orig", 10));

                // An existing orig.txt makes the unique path take the "_1" suffix.
                File.WriteAllText(Path.Combine(app.Home, "orig.txt"), "");
                Assert.Equal(Path.Combine(app.Home, "orig_1.txt"), c1.GetUniqueFilePath(app.Home, "orig", ".txt"));
            }
        }

        [Fact]
        public void ExportTitlesMapToTheWorkerNumbers()
        {
            string[] titles = { "PST", "EML", "EMLX", "MSG", "DOCX", "DOC", "HTML", "PDF", "MBOX", "Thunderbird", "IMAP", "Notes", "CSV", "TXT" };
            for (int i = 0; i < titles.Length; i++)
            {
                Assert.Equal(i, c1.GetSelectedExportType(titles[i]));
                Assert.Equal(titles[i], c1.GetExportTypeString(i));
            }
            // Number 14, one past the last title, gives an empty string.
            Assert.Equal("", c1.GetExportTypeString(14));
        }

        [Fact]
        public void OnlyEmlFilesDirectlyInAFolderAreCounted()
        {
            using (var app = new AppRunner())
            {
                string dir = Path.Combine(app.Home, "in");
                app.Eml(dir, "a.eml", "a");
                app.Eml(dir, "b.eml", "b");
                app.Eml(Path.Combine(dir, "sub"), "c.eml", "c");
                File.WriteAllText(Path.Combine(dir, "note.txt"), "");

                // sub/c.eml and note.txt are not counted, so the result is 2, and a missing folder
                // gives 0.
                Assert.Equal(2, c1.getMsgFileCountInDir(dir));
                Assert.Equal(0, c1.getMsgFileCountInDir(Path.Combine(dir, "missing")));
                Assert.True(c1.FindFileInInputList(dir + "/a.eml", new System.Collections.Generic.List<string> { dir + "/a.eml" }));
            }
        }
    }
}
