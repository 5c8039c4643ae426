/*
 * For each cell request, takes the row from the shared data source and chooses its field by the
 * column's identifier, then returns a new read-only, borderless text field holding it. Failures,
 * such as a row outside the list, are logged and yield null instead of a view.
 */
using System;
using AppKit;

namespace EMLConverter
{
    /// <summary>Shows each Tab4 row's value for the column's identifier (Name, Total, Converted, Failed, Status).</summary>
    public class Tab4TableDelegate : NSTableViewDelegate
    {
        private readonly Tab4TableDataSource DataSource;

        public Tab4TableDelegate(Tab4TableDataSource datasource)
        {
            DataSource = datasource;
        }

        public override NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
        {
            try
            {
                Tab4Table item = DataSource.Tab4TableList[(int)row];
                string text;
                // Matching is exact and case-sensitive. A null column or any other identifier
                // falls to the default and shows Name; for example, an identifier of "total" shows
                // the name, not the total.
                switch (tableColumn?.Identifier)
                {
                    case "Total": text = item.Total; break;
                    case "Converted": text = item.Converted; break;
                    case "Failed": text = item.Failed; break;
                    case "Status": text = item.Status; break;
                    default: text = item.Name; break;
                }
                return new NSTextField
                {
                    StringValue = text ?? "",
                    Editable = false,
                    Bordered = false,
                    DrawsBackground = false
                };
            }
            catch (Exception es)
            {
                string strError = string.Format("{0} exception caught", es);
                Log.WriteErrorLog(" " + strError + " in Tab4TableDelegate.GetViewForItem func");
                return null;
            }
        }
    }
}
