// Stand-in for the numeric text box of the maker's utility library (UtilsUC), as 022 uses it: a
// TextBox whose UshortValue is its Text read as a number (0 when the text is not one).
using System.Windows.Forms;

namespace UtilsUC
{
    public class NumericTextBox : TextBox
    {
        public ushort UshortValue
        {
            get
            {
                ushort value;
                ushort.TryParse(Text, out value);
                return value;
            }
        }
    }
}
