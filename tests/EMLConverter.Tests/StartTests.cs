/*
 * Checks the window's first state, then quitting, closing, a stored licence, activation and the
 * header menu, each in its own scripted session. When the exit question is answered, 1000 keeps
 * the application running and 1001 lets it exit.
 */
using System.IO;
using Xunit;

namespace EMLConverter.Tests
{
    /// <summary>
    /// Start, quit and close, the licence check, the licence and About dialogs and the header menu.
    /// </summary>
    public class StartTests
    {
        [Fact]
        public void StartsAsDemoAndQuitAsksFirst()
        {
            using (var app = new AppRunner())
            {
                // The first quit is declined with 1000, so ActLic can still be shown before the
                // second quit exits.
                string output = app.Run("show window", "show PopupExportType", "show PopupNameCon", "show TabView", "quit", "1000", "show ActLic", "quit", "1001");

                Assert.Contains("window: title=\"EML Converter (Demo Version)\"", output);
                Assert.Contains("    Thunderbird", output);
                Assert.Contains("    Auto Increment", output);
                Assert.Contains("TabView: tabs selected=\"" , output);
                Assert.Contains("index=0", output);
                Assert.Equal(2, output.Split("ALERT Warning | Exit Application").Length - 1);
                Assert.Contains("ActLic: button title=", output);
                Assert.EndsWith("EXIT 0", output.TrimEnd());
                // Starting creates the report folder on the desktop.
                Assert.True(Directory.Exists(Path.Combine(app.Desktop, "EMLConverter", "EMLConverterReport")));
            }
        }

        [Fact]
        public void CloseAsksAndNoKeepsTheWindow()
        {
            using (var app = new AppRunner())
            {
                string output = app.Run("close", "1000", "show window", "close", "1001", "show window");

                Assert.Equal(2, output.Split("Exit Application").Length - 1);
                // The pieces after the first split mark window printouts; there is only one,
                // because after 1001 the window is gone.
                Assert.Single(output.Split("window: title=")[1..]);
            }
        }

        [Fact]
        public void AStoredLicenceIsCheckedAgainAndTheRefusalKeepsTheDemo()
        {
            using (var app = new AppRunner())
            {
                string licFolder = Path.Combine(app.Home, ".config", "EMLConverterReport");
                Directory.CreateDirectory(licFolder);
                // The stored licence is checked again and refused. Afterwards its first line reads
                // 1 instead of 2.
                File.WriteAllLines(Path.Combine(licFolder, "lic.dat"), new[] { "2", "user@example.com", "KEY-1" });

                string output = app.Run("show window", "show PopupExportType", "quit", "1001");

                Assert.Contains("(Demo Version)", output);
                Assert.Contains("    PDF", output);
                Assert.Equal("1", File.ReadAllLines(Path.Combine(licFolder, "lic.dat"))[0]);
            }
        }

        [Fact]
        public void ActivationAsksForBothFieldsAndTheRefusedKeyKeepsTheDemo()
        {
            using (var app = new AppRunner())
            {
                // Activate with only the email asks for the key; with both filled, the refused key
                // shows Activation failed.
                string output = app.Run("click ActLic", "type EmailField user@example.com", "click Activate", "", "type KeyField KEY-1", "click Activate", "",
                    "click Cancel", "show window", "quit", "1001");

                Assert.Contains("PRESENT ActivateLicDlg", output);
                Assert.Contains("Please enter the license key.", output);
                Assert.Contains("Activation failed", output);
                Assert.Contains("DISMISS ActivateLicDlg", output);
                Assert.Contains("(Demo Version)", output);
                // A refused activation writes no licence file.
                Assert.False(File.Exists(Path.Combine(app.Home, ".config", "EMLConverterReport", "lic.dat")));
            }
        }

        [Fact]
        public void HeaderMenuOpensAboutHelpAndTheLog()
        {
            using (var app = new AppRunner())
            {
                // About is opened, its name and version fields shown, then closed with OK, before
                // Help and Buy each pass their address to the opener.
                string output = app.Run("click About", "show ProductNameText", "show VersionText", "click OK", "click Help", "click Buy", "click Log", "quit", "1001");

                Assert.Contains("PRESENT AboutUsDlg", output);
                Assert.Contains("ProductNameText: text=\"EML Converter (Demo Version)\"", output);
                Assert.Contains("VersionText: text=\"Version 1.0\"", output);
                Assert.Contains("DISMISS AboutUsDlg", output);
                Assert.Contains("OPEN-URL " + ConstantsDll.HELPURL, output);
                Assert.Contains("OPEN-URL " + ConstantsDll.BUYURL, output);
                // The log is opened only once a conversion has written it.
                Assert.DoesNotContain("OPEN-FILE", output);
            }
        }
    }
}
