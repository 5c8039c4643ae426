/*
 * Reports one row per entry of the public Tab1TableList, which Tab1TableDelegate reads for each
 * cell.
 */
using System.Collections.Generic;
using AppKit;

namespace EMLConverter
{
    public class Tab1TableDataSource : NSTableViewDataSource
    {
        public List<Tab1Table> Tab1TableList = new List<Tab1Table>();

        public override nint GetRowCount(NSTableView tableView)
        {
            return Tab1TableList.Count;
        }
    }
}
