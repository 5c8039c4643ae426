/*
 * Reports one row per entry of the public Tab4TableList, which Tab4TableDelegate reads to fill
 * each column.
 */
using System.Collections.Generic;
using AppKit;

namespace EMLConverter
{
    public class Tab4TableDataSource : NSTableViewDataSource
    {
        public List<Tab4Table> Tab4TableList = new List<Tab4Table>();

        public override nint GetRowCount(NSTableView tableView)
        {
            return Tab4TableList.Count;
        }
    }
}
