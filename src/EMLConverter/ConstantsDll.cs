/*
 * Gathers the program's fixed text in one static class: product names, export format titles, file
 * and folder parts, button and header titles, table status words, saving log lines and alert
 * texts. It also holds a few public static flags that start with set values and that any code may
 * change at run time. The log folder and file names that Log uses come from here, so renaming them
 * moves where the logs are written.
 */
using System;
using System.IO;

namespace EMLConverter
{
    /// <summary>
    /// The program's constants and the flags shared between the screens and the worker.
    /// </summary>
    public static class ConstantsDll
    {
        // Product names and folders.
        public const string STANDARD_PRODUCTNAME = "EML Converter";
        public const string PRO_PRODUCTNAME = "EML Converter Pro";
        public const string PRODUCTNAMEDEMO = "EML Converter (Demo Version)";
        /// <summary>
        /// The tagline's count of fourteen formats equals both the length of ExportTitles and the
        /// value of ThirteenEight, so all three change together when a format is added or removed.
        /// </summary>
        public const string PRODUCTNAMEFORIMAGE1 = "EML Converter";
        public const string PRODUCTNAMEFORIMAGE2 = "Convert EML files to 14 formats";
        /// <summary>
        /// Log.LogFolder joins PRODUCTROOTDIR and PRODUCTNAMEDIR under the Desktop, so both logs
        /// land in Desktop/EMLConverter/EMLConverterReport.
        /// </summary>
        public const string PRODUCTROOTDIR = "EMLConverter";
        public const string PRODUCTNAMEDIR = "EMLConverterReport";
        public const string VERSION = "1.0";

        // Addresses of the header menu and the Buy, Help and Support buttons.
        public const string HELPURL = "https://www.example.com/eml-converter/help";
        public const string SUPPORTURL = "https://www.example.com/eml-converter/support";
        public const string BUYURL = "https://www.example.com/eml-converter/buy";

        // The licence tool beside the program.
        public static readonly string efl = Path.Combine(AppContext.BaseDirectory, "efl");

        // Appearance names: dark and light.
        public const string ThreeOne = "NSAppearanceNameDarkAqua";
        public const string ThreeTwo = "NSAppearanceNameAqua";

        // Product types: demo, standard, pro.
        public const string ThreeFour = "1";
        public const string ThreeFive = "2";
        public const string ThreeSix = "3";

        // Export titles of PopupExportType.
        public const string FourFour = "PST";
        public const string ThreeSeven = "PDF";
        public const string ThreeEight = "IMAP";
        public const string FourFive = "HTML";
        public const string FourSix = "MBOX";
        public const string FourSeven = "Thunderbird";
        public const string FourEight = "DOCX";
        public const string FourNine = "DOC";
        public const string TenNine = "CSV";
        public const string ElevenOne = "TXT";
        /// <summary>
        /// Ten entries come from the named constants above and four are literals; an entry's index
        /// is its place in this array, so inserting a title shifts every later index.
        /// </summary>
        public static readonly string[] ExportTitles = { FourFour, "EML", "EMLX", "MSG", FourEight, FourNine, FourFive, ThreeSeven, FourSix, FourSeven, ThreeEight, "Notes", TenNine, ElevenOne };

        // Paths, extensions and separators.
        public const string ThreeNine = "/";
        /// <summary>
        /// Bound at compile time to PRODUCTROOTDIR, so the two always hold the same folder name.
        /// </summary>
        public const string FourZero = PRODUCTROOTDIR;
        public const string FourOne = "993";
        public const string FourTwo = "All Selected Items";
        public const string FiveZero = "0";
        public const string FiveOne = "eml";
        public const string FiveSeven = "/*";
        public const string FiveSix = "SavingLog.txt";
        public const string FiveEight = ".";
        public const string FiveNine = ".sbd";
        public const string SixOne = "*.eml";
        public const string SixThree = ".csv";
        public const string SixFive = "Files";
        public const string SixEight = ".pst";
        public const string SixNine = "_";
        public const string FIVE04 = "png";
        public const string FIVE09 = "AppIcon";
        public const string TenTen = "\n";
        public const string szQuotes = "\"";
        public const string szSep = ",";
        /// <summary>
        /// A CSV header row of two quoted fields joined by a comma, built from the same characters
        /// as szQuotes and szSep.
        /// </summary>
        public const string strDContents = "\"Display Name\",\"Email Address\"";
        public const double SixZero = 100.0;
        public const int ThirteenEight = 14;

        // Button titles.
        public const string FiveThree = "Next";
        public const string FiveFour = "Convert";
        public const string FiveFive = "Stop";
        public const string ThirteenFour = "Show Report";

        // Header menu.
        public static readonly string[] titles = { "Help", "Support", "About", "Buy", "Log" };
        /// <summary>
        /// The two arrays pair by position: each lowercase entry of imageNames spells the title at
        /// the same index, so reordering one needs the same change in the other.
        /// </summary>
        public static readonly string[] imageNames = { "help", "support", "about", "buy", "log" };

        // Status of an item in the Tab4 table.
        public const string SevenZero = "aborted";
        public const string SevenOne = "completed";

        // Saving log lines.
        public const string ElevenZero = "EML";
        /// <summary>
        /// Each of these labels ends in " : " so a value can be appended directly. ElevenFive,
        /// ElevenNine and TwelveSix hold identical text.
        /// </summary>
        public const string ElevenTwo = "Folder Name : ";
        public const string ElevenThree = "Total ";
        public const string ElevenFour = " files in folder : ";
        public const string ElevenFive = "Total members saved : ";
        public const string ElevenSix = "Total files saved : ";
        public const string ElevenSeven = "Total files failed : ";
        public const string ElevenEight = "Failed files :";
        public const string ElevenNine = "Total members saved : ";
        public const string ElevenTen = "File not saved";
        public const string TwelveOne = "File saved";
        public const string TwelveTwo = "File Name : ";
        public const string TwelveThree = "Destination Path : ";
        public const string TwelveFour = "Total folders processed : ";
        public const string TwelveFive = "Total files processed : ";
        public const string TwelveSix = "Total members saved : ";
        public const string TwelveSeven = "Total files saved : ";
        public const string TwelveEight = "Total files failed : ";
        public const string TwelveNine = "Conversion aborted";
        public const string TwelveTen = "Conversion completed";

        // Completion and demo alerts.
        public const string ThirteenFive = " file conversion is aborted. Please check destination folder ";
        /// <summary>
        /// These texts start and end with a space, so a format title goes before them and a folder
        /// path after, e.g. "PDF" + ThirteenSix + path.
        /// </summary>
        public const string ThirteenSix = " file conversion is complete. Please check destination folder ";
        public const string ThirteenSeven = "Conversion completed";
        public const string ThirteenOne = "The demo version converts the first 25 messages only. Buy the full version to convert all messages.";
        public const string ThirteenTwo = "The demo version saves the first 5 members of each list only. Buy the full version to save all members.";
        public const string ThirteenThree = "Demo Version";
        public const string TAB3_TB_HELP_TEXT = "No Thunderbird profile was found. Install Thunderbird and start it once, then choose this format again.";

        // Shared flags.
        public static string strProdTypeG = ThreeFour;
        /// <summary>
        /// Product types are stored as digit strings, not ints; starting at ThreeFour means the
        /// program counts as the demo until something assigns another type.
        /// </summary>
        public static string strEmailG = "";
        public static string strLicG = "";
        public static int iBKModeG = 1;
        public static int TBInstallFlag = 0;
        public static int iECCheck = 0;
        public static bool MIDFlag = false;
        public static bool _quitConfirmed = false;
    }
}
