// Stand-in for BrightIdeasSoftware.ObjectListView (the third-party ObjectListView library, not
// served as a package; used by 017 DiscoveryForm). A ListView in Details view that shows one row
// per model object: each cell's text comes from the column's AspectName read by reflection on the
// model, turned into text by the column's AspectToStringConverter, else its AspectToStringFormat,
// else ToString(); a column's ImageGetter gives the cell's image key (or index) in SmallImageList.
// FormatRow is raised each time a row is built. Rows are drawn by the control: button columns
// (IsButton) as push buttons, and a click on such a cell raises ButtonClick. FocusedObject is the
// model of the focused row.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

namespace BrightIdeasSoftware
{
    public class ObjectListView : ListView, ISupportInitialize
    {
        public ObjectListView()
        {
            AllColumns = new List<OLVColumn>();
            OwnerDraw = true;
        }

        public List<OLVColumn> AllColumns { get; set; }

        public bool CellEditUseWholeCell { get; set; }

        /// <summary>
        /// RowHeight is only stored in this stub and rows keep the ListView's own height, unlike
        /// ObjectListView, which sets each row to this many pixels.
        /// </summary>
        public int RowHeight { get; set; }

        /// <summary>
        /// EmptyListMsg is only stored in this stub, so an empty list shows no text, unlike
        /// ObjectListView, which draws this message over an empty list.
        /// </summary>
        public string EmptyListMsg { get; set; }

        /// <summary>
        /// UseAlternatingBackColors is only stored in this stub, so every row is painted alike,
        /// unlike ObjectListView, which shades alternate rows.
        /// </summary>
        public bool UseAlternatingBackColors { get; set; }

        /// <summary>
        /// UseHotItem is only stored in this stub, so the row under the mouse is not highlighted,
        /// unlike ObjectListView, which marks it.
        /// </summary>
        public bool UseHotItem { get; set; }

        public event EventHandler<CellClickEventArgs> ButtonClick;

        public event EventHandler<FormatRowEventArgs> FormatRow;

        /// <summary>
        /// The model shown in the focused row, or null.
        /// </summary>
        public object FocusedObject
        {
            get
            {
                OLVListItem item = FocusedItem as OLVListItem;
                return item == null ? null : item.RowObject;
            }
        }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        public void AddObject(object modelObject)
        {
            OLVListItem item = new OLVListItem(modelObject);
            FillItem(item);
            Items.Add(item);
        }

        public void UpdateObjects(ICollection modelObjects)
        {
            foreach (object model in modelObjects)
            {
                foreach (OLVListItem item in Items)
                {
                    if (ReferenceEquals(item.RowObject, model))
                        FillItem(item);
                }
            }
            Invalidate();
        }

        private void FillItem(OLVListItem item)
        {
            item.SubItems.Clear();
            for (int i = 0; i < Columns.Count; i++)
            {
                OLVColumn column = Columns[i] as OLVColumn;
                string text = column == null ? string.Empty : column.GetStringValue(item.RowObject);
                if (i == 0)
                    item.Text = text;
                else
                    item.SubItems.Add(text);
                if (column != null && column.ImageGetter != null)
                {
                    object image = column.ImageGetter(item.RowObject);
                    item.SubItems[i].Tag = image;
                }
            }
            FormatRow?.Invoke(this, new FormatRowEventArgs(item));
        }

        protected override void OnDrawColumnHeader(DrawListViewColumnHeaderEventArgs e)
        {
            e.DrawDefault = true;
            base.OnDrawColumnHeader(e);
        }

        protected override void OnDrawItem(DrawListViewItemEventArgs e)
        {
            e.DrawDefault = false;
            base.OnDrawItem(e);
        }

        protected override void OnDrawSubItem(DrawListViewSubItemEventArgs e)
        {
            OLVColumn column = e.ColumnIndex < Columns.Count ? Columns[e.ColumnIndex] as OLVColumn : null;
            Rectangle bounds = e.Bounds;
            bool selected = e.Item.Selected;
            Color back = selected ? SystemColors.Highlight : (e.Item.UseItemStyleForSubItems ? e.Item.BackColor : e.SubItem.BackColor);
            Color fore = selected ? SystemColors.HighlightText : e.Item.ForeColor;
            using (Brush brush = new SolidBrush(back))
            {
                e.Graphics.FillRectangle(brush, bounds);
            }

            if (column != null && column.IsButton)
            {
                Size size = column.ButtonSizing == OLVColumn.ButtonSizingMode.FixedBounds && !column.ButtonSize.IsEmpty
                    ? new Size(Math.Min(column.ButtonSize.Width, bounds.Width - 2), Math.Min(column.ButtonSize.Height, bounds.Height))
                    : new Size(bounds.Width - 4, bounds.Height);
                Rectangle button = new Rectangle(bounds.X + (bounds.Width - size.Width) / 2, bounds.Y + (bounds.Height - size.Height) / 2, size.Width, size.Height);
                ButtonRenderer.DrawButton(e.Graphics, button, false, PushButtonState.Normal);
                TextRenderer.DrawText(e.Graphics, e.SubItem.Text, Font, button, SystemColors.ControlText,
                    TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine | TextFormatFlags.NoPadding);
                return;
            }

            Rectangle textBounds = bounds;
            object imageKey = e.SubItem.Tag;
            if (imageKey != null && SmallImageList != null)
            {
                Image image = imageKey is int index
                    ? (index >= 0 && index < SmallImageList.Images.Count ? SmallImageList.Images[index] : null)
                    : SmallImageList.Images[imageKey.ToString()];
                if (image != null)
                {
                    e.Graphics.DrawImage(image, bounds.X + 2, bounds.Y + (bounds.Height - image.Height) / 2, image.Width, image.Height);
                    textBounds = new Rectangle(bounds.X + image.Width + 4, bounds.Y, Math.Max(0, bounds.Width - image.Width - 4), bounds.Height);
                }
            }
            TextFormatFlags flags = TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine | TextFormatFlags.EndEllipsis;
            if (column != null && column.TextAlign == HorizontalAlignment.Center)
                flags |= TextFormatFlags.HorizontalCenter;
            TextRenderer.DrawText(e.Graphics, e.SubItem.Text, Font, textBounds, fore, flags);
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            ListViewHitTestInfo hit = HitTest(e.Location);
            OLVListItem item = hit.Item as OLVListItem;
            if (item == null)
                return;
            int columnIndex = ColumnAt(e.X);
            OLVColumn column = columnIndex >= 0 ? Columns[columnIndex] as OLVColumn : null;
            if (column != null && column.IsButton)
                ButtonClick?.Invoke(this, new CellClickEventArgs(item, item.Index));
        }

        /// <summary>
        /// The index of the column under the x coordinate, or -1.
        /// </summary>
        private int ColumnAt(int x)
        {
            int left = 0;
            foreach (ColumnHeader header in Columns)
            {
                if (x >= left && x < left + header.Width)
                    return header.Index;
                left += header.Width;
            }
            return -1;
        }
    }
}
