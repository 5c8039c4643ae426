/*
 * Serves the Node tree to an outline view. A null item stands for the invisible top, whose only
 * child is Root; every other item is a Node whose leaf list gives its children in order.
 */
using System;
using AppKit;
using Foundation;

namespace EMLConverter
{
    /// <summary>The Tab2 tree: the root node is the single top-level item, its leaves are the children.</summary>
    public class Tab2TableDataSource : NSOutlineViewDataSource
    {
        public Node Root;

        public Tab2TableDataSource(Node root)
        {
            Root = root;
        }

        public override nint GetChildrenCount(NSOutlineView outlineView, NSObject item)
        {
            if (item == null)
            {
                // With no Root the outline is empty, so GetChild is never asked for the top.
                return Root == null ? 0 : 1;
            }
            Node node = item as Node;
            return node == null ? 0 : node.leaf.Count;
        }

        public override NSObject GetChild(NSOutlineView outlineView, nint childIndex, NSObject item)
        {
            try
            {
                if (item == null)
                {
                    return Root;
                }
                // A non-Node item or an index past the list throws here, which is logged and
                // yields null.
                return ((Node)item).leaf[(int)childIndex];
            }
            catch (Exception es)
            {
                string strError = string.Format("{0} exception caught", es);
                Log.WriteErrorLog(" " + strError + " in Tab2TableDataSource.GetChild func");
                return null;
            }
        }

        public override bool ItemExpandable(NSOutlineView outlineView, NSObject item)
        {
            Node node = item as Node;
            // A folder with files of its own but no child nodes shows no disclosure triangle.
            return node != null && node.HasChildren;
        }
    }
}
