// Stand-in for the ObjectListView event arguments (BrightIdeasSoftware, not served; used by 017
// DiscoveryForm): a click on a button cell, and the formatting of a row as it is built.
using System;

namespace BrightIdeasSoftware
{
    public class CellClickEventArgs : EventArgs
    {
        public CellClickEventArgs(OLVListItem item, int rowIndex)
        {
            Item = item;
            RowIndex = rowIndex;
        }

        public OLVListItem Item { get; private set; }

        public int RowIndex { get; private set; }
    }

    public class FormatRowEventArgs : EventArgs
    {
        public FormatRowEventArgs(OLVListItem item)
        {
            Item = item;
        }

        public OLVListItem Item { get; private set; }
    }
}
