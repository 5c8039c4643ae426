/*
 * Drives the first three wizard tabs with scripted commands and reads back the printed state of
 * their table, tree and fields. The tests check what each page accepts or refuses and what each
 * alert says. They also check how the tree's checkboxes decide which folders reach the output,
 * with some tests finishing in an EML conversion so that choice shows in the written files.
 */
using System.IO;
using Xunit;

namespace EMLConverter.Tests
{
    /// <summary>
    /// Tab1 input list, Tab2 scan and selection tree, Tab3 options.
    /// </summary>
    public class PagesTests
    {
        [Fact]
        public void Tab1AddsEmlFilesAndFoldersOnceAndRemovesThem()
        {
            using (var app = new AppRunner())
            {
                string dir = app.Samples();
                string a = Path.Combine(dir, "plain.eml"), b = Path.Combine(dir, "html.eml"), txt = Path.Combine(app.Home, "note.txt");
                File.WriteAllText(txt, "");
                // Pipe-separated paths pick several items at once. The .txt file is not added, and
                // the second pick of a does not add it again.
                string output = app.Run("click NextButton", "", "click Tab1AddFiles", a + "|" + b + "|" + txt, "click Tab1AddFiles", a, "click Tab1AddFolder", dir,
                    "show Tab1Table", "click Tab1Remove", "", "rows Tab1Table 0,2", "click Tab1Remove", "show Tab1Table", "click Tab1RemoveAll", "show Tab1Table", "quit", "1001");

                Assert.Contains("You have not selected any files or folders.", output);
                // Each show prints one table block, so Split puts the first, second and third
                // printouts in tables[1], [2] and [3].
                string[] tables = output.Split("Tab1Table: table rows=");
                // Three rows: a, b and the folder, in the order they were added.
                Assert.StartsWith("3 ", tables[1]);
                Assert.Contains("0: " + a, tables[1]);
                Assert.Contains("2: " + dir + "\n", tables[1].Replace("\r", ""));
                Assert.DoesNotContain(txt, tables[1]);
                // Removing rows 0 and 2 leaves only b, and RemoveAll then empties the table.
                Assert.StartsWith("1 ", tables[2]);
                Assert.Contains(b, tables[2]);
                Assert.StartsWith("0 ", tables[3]);
                // The alert appears twice: once for Next with an empty list and once for Remove
                // with no row selected.
                Assert.Equal(2, output.Split("You have not selected any files or folders.").Length - 1);
            }
        }

        [Fact]
        public void Tab2CountsEachFolderAndTheCheckboxesSelectWhatIsConverted()
        {
            using (var app = new AppRunner())
            {
                string dir = app.Samples();
                app.Eml(Path.Combine(dir, "sub", "deep"), "d.eml", "Deep");
                string output = app.Run("click Tab1AddFolder", dir, "click NextButton", "wait NextButton", "show Tab2OutlineView", "show Tab2WaitMessage2",
                    "toggle Tab2OutlineView 2", "show Tab2OutlineView", "click NextButton", "choose PopupExportType EML", "click NextButton", "wait", "1001", "", "quit", "1001");

                // Counts are per folder: sub still shows 1 although deep below it holds another
                // message.
                Assert.Contains("[x] " + dir + " (4)", output);
                Assert.Contains("    [x] sub (1)", output);
                Assert.Contains("Files scanning is complete", output);
                // Unchecking row 2, sub, leaves its parent on row 1 partly checked.
                Assert.Contains("  1:   [-] " + dir + " (4)", output);
                Assert.Contains("    [ ] sub (1)", output);
                string result = app.Output();
                // Three of the root's four files are written, without the empty one. sub, along
                // with deep under it, is left out.
                Assert.Equal(3, Directory.GetFiles(Path.Combine(result, "in")).Length);
                Assert.False(Directory.Exists(Path.Combine(result, "in", "sub")));
            }
        }

        [Fact]
        public void Tab2ExpandShowsADeeperFolderThatCanBeLeftOut()
        {
            using (var app = new AppRunner())
            {
                string dir = app.Samples();
                app.Eml(Path.Combine(dir, "sub", "deeper"), "d.eml", "Deeper");
                string output = app.Run("click Tab1AddFolder", dir, "click NextButton", "wait NextButton", "expand Tab2OutlineView 2", "toggle Tab2OutlineView 3",
                    "show Tab2OutlineView", "click NextButton", "choose PopupExportType EML", "click NextButton", "wait", "1001", "", "quit", "1001");

                // Expanding row 2 shows deeper as row 3. Unchecking deeper marks sub as partly
                // checked, yet sub's own message is still converted.
                Assert.Contains("  2:     [-] sub (1)", output);
                Assert.Contains("  3:       [ ] deeper (1)", output);
                string result = app.Output();
                Assert.Single(Directory.GetFiles(Path.Combine(result, "in", "sub")));
                Assert.False(Directory.Exists(Path.Combine(result, "in", "sub", "deeper")));
            }
        }

        [Fact]
        public void Tab2AlertsForNothingCheckedAndNoEmlAndBackClearsTheTree()
        {
            using (var app = new AppRunner())
            {
                string dir = app.Samples();
                string none = Path.Combine(app.Home, "none");
                Directory.CreateDirectory(none);
                // Unchecking row 0 clears the whole tree, so Next alerts. After Back, an empty
                // folder is scanned and gives the no-eml alert.
                string output = app.Run("click Tab1AddFolder", dir, "click NextButton", "wait NextButton", "toggle Tab2OutlineView 0", "click NextButton", "",
                    "click BackButton", "show Tab2OutlineView", "click Tab1RemoveAll", "click Tab1AddFolder", none, "click NextButton", "wait", "", "quit", "1001");

                Assert.Contains("You have not selected any files or folders.", output);
                // After Back the tree prints with a single row left.
                Assert.Contains("Tab2OutlineView: table rows=1 ", output);
                Assert.Contains("No valid eml file found.", output);
            }
        }

        [Fact]
        public void Tab3ShowsTheOptionsOfEachFormatAndChecksTheFields()
        {
            using (var app = new AppRunner())
            {
                string dir = app.Samples();
                // The script walks PDF, CSV, IMAP and EML in turn. It shows their fields, submits
                // the IMAP options with empty email and then empty port, and moves the destination
                // through desktop, source folder and browsed home before clearing it.
                string output = app.Run("click Tab1AddFolder", dir, "click NextButton", "wait NextButton", "click NextButton",
                    "choose PopupExportType PDF", "show Tab3PdfAtt", "show ECCheck", "show PopupNameCon",
                    "choose PopupExportType CSV", "show PopupNameCon", "show Tab3Box2Radio",
                    "choose PopupExportType IMAP", "show Tab3Box4EditEmail", "show CheckDefault", "click NextButton", "",
                    "type Tab3Box4EditEmail test@example.com", "type Tab3Box4EditPassword secret", "type Tab3Box4EditHost 127.0.0.1", "type Tab3Box4EditPort ", "click NextButton", "",
                    "choose PopupExportType EML", "show DestPathField", "click Tab3Box2Radio", "show DestPathField", "click Tab3Box2Radio",
                    "click Tab3Box2DestBrowseButton", app.Home, "show DestPathField", "type DestPathField ", "click NextButton", "",
                    "click BackButton", "show TabView", "quit", "1001");

                Assert.Contains("Tab3PdfAtt: checkbox title=", output);
                Assert.Matches("Tab3PdfAtt: .*hidden=false enabled=true", output);
                Assert.Matches("ECCheck: .*hidden=false", output);
                Assert.Matches("PopupNameCon: popup .*enabled=true", output);
                // PopupNameCon is enabled for PDF and disabled for CSV, so both states must
                // appear.
                Assert.Matches("PopupNameCon: popup .*enabled=false", output);
                Assert.Matches("Tab3Box4EditEmail: .*hidden=false", output);
                Assert.Contains("You have not entered IMAP email address.", output);
                Assert.Contains("You have not entered IMAP port.", output);
                // The destination starts on the desktop, switches to the source folder with the
                // radio, and takes the home folder chosen through Browse.
                Assert.Contains("DestPathField: text=\"" + app.Desktop + "\"", output);
                Assert.Contains("DestPathField: text=\"" + dir + "\"", output);
                Assert.Contains("DestPathField: text=\"" + app.Home + "\"", output);
                Assert.Contains("You have not selected destination path.", output);
                // Back from the options returns the tab view to its second tab.
                Assert.Contains("index=1", output);
            }
        }
    }
}
