/*
 * An editable combo box that opens its drop-down while the user types and keeps the caret and text
 * selection from being changed by that opening. On a key release it saves the editable text box's
 * caret and selection, sets a repair flag, opens the drop-down and clears the flag; any selection
 * change the text box raises in between is undone by restoring the saved values.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Teldetix.Controls;

namespace Teldetix.Ntable.MainWizard
{
    class CustomSearchComboBox : ComboBoxWin8
    {
        private TextBox _textBox;
        private bool _repairSelection;
        private int _lastCaretPosition;
        private int _lastSelectionLength;
        private int _lastSelectionStart;
        private bool _dontRaiseSelectionChanged;

        public override void OnApplyTemplate()
        {
            AddIn.ExecIfPossibleSafeNoMessages(() =>
            {
                base.OnApplyTemplate();
                if (TextBox != null)
                {
                    TextBox.SelectionChanged += OnTextBoxSelectionChanged;
                }
            });
        }

        /// <summary>
        /// Looked up lazily from the template part PART_EditableTextBox and cached; it stays null
        /// until a template containing that part is applied.
        /// </summary>
        private TextBox TextBox
        {
            get
            {
                if (_textBox == null)
                {
                    var childItem = GetTemplateChild("PART_EditableTextBox");
                    if (childItem != null)
                    {
                        _textBox = (TextBox)childItem;
                    }
                }
                return _textBox;
            }
        }

        private void OnTextBoxSelectionChanged(object sender, RoutedEventArgs e)
        {
            AddIn.ExecIfPossibleSafeNoMessages(() =>
            {
                if (_dontRaiseSelectionChanged)
                    return;
                // Setting the caret and selection raises SelectionChanged again, and this flag
                // makes those nested calls return at once.
                _dontRaiseSelectionChanged = true;
                if (_repairSelection)
                {
                    TextBox.CaretIndex = _lastCaretPosition;
                    TextBox.SelectionStart = _lastSelectionStart;
                    TextBox.SelectionLength = _lastSelectionLength;
                }
                _dontRaiseSelectionChanged = false;
            });
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            AddIn.ExecIfPossibleSafeNoMessages(() =>
     {
         base.OnKeyUp(e);

         // Escape, non-editable or read-only boxes and an already open drop-down are skipped.
         if (e.Key != Key.Escape && IsEditable && !IsReadOnly && !IsDropDownOpen)
         {
             _lastCaretPosition = TextBox.CaretIndex;
             _lastSelectionStart = TextBox.SelectionStart;
             _lastSelectionLength = TextBox.SelectionLength;
             _repairSelection = true;
             IsDropDownOpen = true;
             _repairSelection = false;
         }
     });
        }
    }
}
