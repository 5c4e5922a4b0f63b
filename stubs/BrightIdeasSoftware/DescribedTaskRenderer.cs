// Stand-in for the ObjectListView renderers (BrightIdeasSoftware, not served; used by 017
// DiscoveryForm). DescribedTaskRenderer keeps the title/description settings it is given; the
// stand-in list draws every text cell the same way, so the settings change nothing on screen.
using System.Drawing;

namespace BrightIdeasSoftware
{
    public interface IRenderer
    {
    }

    public class DescribedTaskRenderer : IRenderer
    {
        public string DescriptionAspectName { get; set; }

        public Font TitleFont { get; set; }

        public Font DescriptionFont { get; set; }

        public int ImageTextSpace { get; set; }

        public int TitleDescriptionSpace { get; set; }

        public bool UseGdiTextRendering { get; set; }
    }
}
