/*
 * Carries one row of the status table as five strings; counts arrive already formatted, such as
 * "12", and the delegate shows each as given, with null shown as empty text.
 */
namespace EMLConverter
{
    /// <summary>A row of the Tab4 status table.</summary>
    public class Tab4Table
    {
        public Tab4Table(string name, string total, string converted, string failed, string status)
        {
            Name = name;
            Total = total;
            Converted = converted;
            Failed = failed;
            Status = status;
        }

        public string Name { get; set; }
        public string Total { get; set; }
        public string Converted { get; set; }
        public string Failed { get; set; }
        public string Status { get; set; }
    }
}
