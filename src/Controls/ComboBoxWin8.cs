using System.Windows.Controls;

namespace Teldetix.Controls
{
    /// <summary>
    /// Base of the panel's combo boxes. It keeps the standard ComboBox style and template, so an
    /// editable one has its PART_EditableTextBox.
    /// </summary>
    public class ComboBoxWin8 : ComboBox
    {
    }
}
