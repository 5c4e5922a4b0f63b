// Stand-in for UtilsUC.HMI.TabControlExt of the maker's utility library (used by 017
// ConfigControl). A TabControl that paints its own tab captions when DrawMode is OwnerDrawFixed:
// each tab is filled with BackGroundColor and its caption drawn in the control-text colour, bold
// for the selected tab.
using System.Drawing;
using System.Windows.Forms;

namespace UtilsUC.HMI
{
    public class TabControlExt : TabControl
    {
        private Color backGroundColor = SystemColors.Control;

        public Color BackGroundColor
        {
            get { return backGroundColor; }
            set { backGroundColor = value; Invalidate(); }
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            if (e.Index < 0 || e.Index >= TabPages.Count)
                return;
            Rectangle bounds = GetTabRect(e.Index);
            bool selected = e.Index == SelectedIndex;
            using (Brush background = new SolidBrush(selected ? backGroundColor : ControlPaint.Dark(backGroundColor, 0.05f)))
            {
                e.Graphics.FillRectangle(background, bounds);
            }
            using (Font font = new Font(Font, selected ? FontStyle.Bold : FontStyle.Regular))
            {
                TextRenderer.DrawText(e.Graphics, TabPages[e.Index].Text, font, bounds, SystemColors.ControlText,
                    TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine);
            }
            base.OnDrawItem(e);
        }
    }
}
