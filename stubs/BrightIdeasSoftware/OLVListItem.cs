// Stand-in for BrightIdeasSoftware.OLVListItem (ObjectListView, not served; used by 017
// DiscoveryForm): a ListView row that remembers the model it shows.
using System.Windows.Forms;

namespace BrightIdeasSoftware
{
    public class OLVListItem : ListViewItem
    {
        public OLVListItem(object rowObject)
        {
            RowObject = rowObject;
        }

        public object RowObject { get; private set; }
    }
}
