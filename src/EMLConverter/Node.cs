using System.Collections.Generic;
using Foundation;

namespace EMLConverter
{
    /// <summary>
    /// One item of the Tab2 tree: a folder (itemFlag 1) or a file (itemFlag 2), with the count of
    /// message files it holds and its check state (1 off, 2 on, 3 mixed).
    /// </summary>
    public class Node : NSObject
    {
        public Node(string text, string fullName, string root, long pid, long nid, int itemFlag, int unused, int fileCount, string folder)
        {
            Text = text;
            FullName = fullName;
            this.root = root;
            Pid = pid;
            Nid = nid;
            this.itemFlag = itemFlag;
            this.fileCount = fileCount;
            this.folder = folder;
            State = 2;
        }

        public string Text { get; set; }
        public string FullName { get; set; }
        public string root { get; set; }
        public long Pid { get; set; }
        public long Nid { get; set; }
        public int itemFlag { get; set; }
        public int fileCount { get; set; }
        public string folder { get; set; }
        public string Name => folder;
        public Node Parent { get; set; }
        public int State { get; set; }

        /// <summary>The children; NodeList is the same list.</summary>
        public List<Node> leaf { get; } = new List<Node>();
        public List<Node> NodeList => leaf;
        public bool HasChildren => leaf.Count > 0;
    }
}
