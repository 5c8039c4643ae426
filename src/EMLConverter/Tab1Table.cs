namespace EMLConverter
{
    /// <summary>A row of the Tab1 table: a chosen file or folder.</summary>
    public class Tab1Table
    {
        public Tab1Table(string filePath)
        {
            FilePath = filePath;
        }

        public string FilePath { get; set; }
    }
}
