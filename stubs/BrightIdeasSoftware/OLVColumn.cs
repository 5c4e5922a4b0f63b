// Stand-in for BrightIdeasSoftware.OLVColumn (ObjectListView, not served; used by 017
// DiscoveryForm): a column that names the model property it shows and how to show it.
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace BrightIdeasSoftware
{
    public delegate string AspectToStringConverterDelegate(object value);

    public delegate object ImageGetterDelegate(object rowObject);

    public class OLVColumn : ColumnHeader
    {
        public enum ButtonSizingMode
        {
            FixedBounds,
            CellBounds,
            TextBounds
        }

        public string AspectName { get; set; }

        public string AspectToStringFormat { get; set; }

        public ButtonSizingMode ButtonSizing { get; set; }

        public Size ButtonSize { get; set; }

        public bool EnableButtonWhenItemIsDisabled { get; set; }

        public bool Groupable { get; set; }

        public bool IsButton { get; set; }

        public bool Sortable { get; set; }

        public IRenderer Renderer { get; set; }

        public AspectToStringConverterDelegate AspectToStringConverter { get; set; }

        public ImageGetterDelegate ImageGetter { get; set; }

        /// <summary>
        /// The value of the AspectName property (or field) of the model; null when it has none.
        /// </summary>
        public object GetValue(object rowObject)
        {
            if (rowObject == null || string.IsNullOrEmpty(AspectName))
                return null;
            Type type = rowObject.GetType();
            PropertyInfo property = type.GetProperty(AspectName, BindingFlags.Instance | BindingFlags.Public);
            if (property != null)
                return property.GetValue(rowObject, null);
            FieldInfo field = type.GetField(AspectName, BindingFlags.Instance | BindingFlags.Public);
            return field == null ? null : field.GetValue(rowObject);
        }

        /// <summary>
        /// The cell text: AspectToStringConverter, else AspectToStringFormat, else ToString().
        /// </summary>
        public string GetStringValue(object rowObject)
        {
            object value = GetValue(rowObject);
            if (AspectToStringConverter != null)
                return AspectToStringConverter(value) ?? string.Empty;
            if (!string.IsNullOrEmpty(AspectToStringFormat))
                return string.Format(AspectToStringFormat, value);
            return value == null ? string.Empty : value.ToString();
        }
    }
}
