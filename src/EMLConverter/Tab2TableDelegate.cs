using System;
using AppKit;
using Foundation;

namespace EMLConverter
{
    /// <summary>
    /// A checkbox per node. A click sets the node and all its descendants to the new state (2 on,
    /// 1 off), then each ancestor becomes on when all its children are on, off when all are off and
    /// it has no files of its own, and mixed (3) otherwise: GetSelectedItems takes the files of a
    /// mixed folder.
    /// </summary>
    public class Tab2TableDelegate : NSOutlineViewDelegate
    {
        public Tab2TableDelegate(Tab2TableDataSource datasource)
        {
        }

        public override NSView GetView(NSOutlineView outlineView, NSTableColumn tableColumn, NSObject item)
        {
            try
            {
                Node node = item as Node;
                if (node == null)
                {
                    return null;
                }

                NSButton check = new NSButton { Title = node.Text ?? "" };
                check.SetButtonType(NSButtonType.Switch);
                check.State = node.State == 2 ? NSCellStateValue.On : (node.State == 3 ? NSCellStateValue.Mixed : NSCellStateValue.Off);
                check.Activated += (sender, e) =>
                {
                    try
                    {
                        SetState(node, check.State == NSCellStateValue.On ? 2 : 1);
                        for (Node parent = node.Parent; parent != null; parent = parent.Parent)
                        {
                            UpdateState(parent);
                        }
                        outlineView.ReloadData();
                    }
                    catch (Exception es)
                    {
                        string strError = string.Format("{0} exception caught", es);
                        Log.WriteErrorLog(" " + strError + " in Tab2TableDelegate.Activated func");
                    }
                };
                return check;
            }
            catch (Exception es)
            {
                string strError = string.Format("{0} exception caught", es);
                Log.WriteErrorLog(" " + strError + " in Tab2TableDelegate.GetView func");
                return null;
            }
        }

        private static void SetState(Node node, int state)
        {
            node.State = state;
            foreach (Node child in node.leaf)
            {
                SetState(child, state);
            }
        }

        private static void UpdateState(Node node)
        {
            if (!node.HasChildren)
            {
                return;
            }
            bool allOn = node.leaf.TrueForAll(n => n.State == 2);
            bool allOff = node.leaf.TrueForAll(n => n.State == 1);
            node.State = allOn ? 2 : (allOff && node.fileCount == 0 ? 1 : 3);
        }
    }
}
