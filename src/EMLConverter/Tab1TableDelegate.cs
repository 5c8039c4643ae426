/*
 * Builds a new read-only, borderless text field for each cell the table requests, filled from the
 * data source shared at construction, so changes to Tab1TableList appear once the table reloads.
 */
using System;
using AppKit;

namespace EMLConverter
{
    /// <summary>Shows the path of each Tab1 row as a text cell.</summary>
    public class Tab1TableDelegate : NSTableViewDelegate
    {
        private readonly Tab1TableDataSource DataSource;

        public Tab1TableDelegate(Tab1TableDataSource datasource)
        {
            DataSource = datasource;
        }

        public override NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
        {
            try
            {
                // Every column shows the same path. A row outside the list throws, which is logged
                // and yields null.
                return new NSTextField
                {
                    StringValue = DataSource.Tab1TableList[(int)row].FilePath ?? "",
                    Editable = false,
                    Bordered = false,
                    DrawsBackground = false
                };
            }
            catch (Exception es)
            {
                string strError = string.Format("{0} exception caught", es);
                Log.WriteErrorLog(" " + strError + " in Tab1TableDelegate.GetViewForItem func");
                return null;
            }
        }
    }
}
