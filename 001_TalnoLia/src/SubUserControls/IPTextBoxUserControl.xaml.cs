using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TalnoLia.SubUserControls
{
    public partial class IPTextBoxUserControl : UserControl
    {
        /// <summary>
        /// Binds two-way by default, so a binding on Address is updated as the user types. A null
        /// value leaves the boxes as they are.
        /// </summary>
        public static readonly DependencyProperty AddressProperty = DependencyProperty.Register("Address", typeof(string), typeof(IPTextBoxUserControl), new FrameworkPropertyMetadata(null, HandlePropertyChanged) { BindsTwoWayByDefault = true });

        public IPTextBoxUserControl()
        {
            InitializeComponent();
            // The list order must match the left-to-right order of the boxes, because
            // CallBackFocusPrevious takes the previous box by index.
            _textBoxes.Add(_ip1);
            _textBoxes.Add(_ip2);
            _textBoxes.Add(_ip3);
            _textBoxes.Add(_ip4);
        }

        public string Address
        {
            get { return (string)GetValue(AddressProperty); }
            set { SetValue(AddressProperty, value); }
        }

        /// <summary>
        /// Fills the boxes from the dot-separated parts in order. "10.0.1" fills the first three
        /// and leaves the fourth unchanged. Each assignment raises TextChanged, which rebuilds
        /// Address from all four boxes.
        /// </summary>
        private static void HandlePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ipTextBox = d as IPTextBoxUserControl;
            if (e.NewValue is string ipText && ipTextBox != null)
            {
                int count = 0;
                foreach (string text in ipText.Split('.'))
                {
                    ipTextBox._textBoxes[count].Text = text;
                    count++;
                }
            }
        }

        private static readonly List<Key> _numbers = new List<Key> { Key.D0, Key.D1, Key.D2, Key.D3, Key.D4, Key.D5, Key.D6, Key.D7, Key.D8, Key.D9 };
        private static readonly List<Key> _numPad = new List<Key> { Key.NumPad0, Key.NumPad1, Key.NumPad2, Key.NumPad3, Key.NumPad4, Key.NumPad5, Key.NumPad6, Key.NumPad7, Key.NumPad8, Key.NumPad9 };
        private static readonly List<Key> _right = new List<Key> { Key.Right };
        private static readonly List<Key> _left = new List<Key> { Key.Left };
        private static readonly List<Key> _tab = new List<Key> { Key.Tab };
        private static readonly List<Key> _delete = new List<Key> { Key.Delete };

        #region Event Handling Methods

        private readonly List<TextBox> _textBoxes = new List<TextBox>();

        /// <summary>
        /// Runs before the TextBox handles the key, so setting Handled stops the key from reaching
        /// the box.
        /// </summary>
        private void IPTexbox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (_numbers.Contains(e.Key) || _numPad.Contains(e.Key))
            {
                // A digit typed into a full box with the caret at its end is swallowed, and focus
                // moves to the next box.
                e.Handled = IsTextAllSelected();
                TryMoveToNextTextBox();
            }
            else if (_left.Contains(e.Key))
            {
                // At caret 0, Left is swallowed and focus goes to the previous box with its caret
                // at the end.
                e.Handled = IsAtBeginningOfTextBox();
                TryMoveToPreviousTextBox();
            }
            else if (_right.Contains(e.Key))
            {
                // Only caret 3 swallows the key. Focus still moves whenever the caret is at the
                // end of the text, so "12" with the caret at 2 also moves on.
                e.Handled = IsAtEndOfTextBox();
                TryMoveToNextIfAtEndOfTextBox();
            }
            else if (_tab.Contains(e.Key) && (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift)
            {
                var currentTextBox = FocusManager.GetFocusedElement(this) as TextBox;
                // Inside the control, Shift+Tab steps box by box. From _ip1 the key is left
                // unhandled so focus can leave the control.
                e.Handled = currentTextBox != _ip1;
                CallBackFocusPrevious(currentTextBox, true);
            }
            else if (_tab.Contains(e.Key))
            {
                var currentTextBox = FocusManager.GetFocusedElement(this) as TextBox;
                // From _ip4 Tab is left unhandled so focus can leave the control.
                e.Handled = currentTextBox != _ip4;
                CallForwardFocusNext(currentTextBox, true);
            }
            else if (e.Key == Key.Back)
            {
                // Backspace is never swallowed. Focus only moves back when the caret is at 0 and
                // nothing is selected.
                TryCallBackFocusPrevious();
            }
            else
            {
                // Every other key is blocked unless IsKeyboardForNonNumbers allows it.
                e.Handled = !IsKeyboardForNonNumbers(e);
            }
        }

        /// <summary>
        /// Control is tested with != 0, so combinations such as Ctrl+Shift+C also pass.
        /// </summary>
        private bool IsKeyboardForNonNumbers(KeyEventArgs e)
        {
            //Allow: Ctrl+C, Ctrl+X, Ctrl+A, Ctrl+V and Delete
            if ((e.Key == Key.C && (e.KeyboardDevice.Modifiers & ModifierKeys.Control) != 0) ||
                 (e.Key == Key.V && (e.KeyboardDevice.Modifiers & ModifierKeys.Control) != 0) ||
                 (e.Key == Key.A && (e.KeyboardDevice.Modifiers & ModifierKeys.Control) != 0) ||
                 (e.Key == Key.X && (e.KeyboardDevice.Modifiers & ModifierKeys.Control) != 0) ||
                 _delete.Contains(e.Key)
               )
            {
                return true;
            }
            return false;
        }

        private void TryMoveToNextTextBox()
        {
            if (IsTextAllSelected())
            {
                var currentTextBox = FocusManager.GetFocusedElement(this) as TextBox;
                CallForwardFocusNext(currentTextBox, true);
            }
        }

        /// <summary>
        /// True for a full box: three characters, caret after the last one and no selection.
        /// </summary>
        private bool IsTextAllSelected()
        {
            var currentTextBox = FocusManager.GetFocusedElement(this) as TextBox;
            return (currentTextBox != null &&
                    currentTextBox.Text.Length == 3 &&
                    currentTextBox.CaretIndex == 3 &&
                    currentTextBox.SelectedText.Length == 0);
        }

        private void IPTexbox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Empty boxes leave empty parts, e.g. "192..1." when the second and fourth boxes are
            // empty.
            this.Address = string.Format("{0}.{1}.{2}.{3}", _ip1.Text, _ip2.Text, _ip3.Text, _ip4.Text);

            var currentTextBox = FocusManager.GetFocusedElement(this) as TextBox;

            // Moves on as soon as a third character puts the caret at the end of the box.
            if (currentTextBox != null && currentTextBox.Text.Length == 3 && currentTextBox.CaretIndex == 3)
            {
                CallForwardFocusNext(currentTextBox, true);
            }
        }

        private bool IsAtBeginningOfTextBox()
        {
            var textBox = FocusManager.GetFocusedElement(this) as TextBox;

            return textBox != null && textBox.CaretIndex == 0;
        }

        private void TryCallBackFocusPrevious()
        {
            var currentTextBox = FocusManager.GetFocusedElement(this) as TextBox;

            if (currentTextBox != null && currentTextBox.CaretIndex == 0 && currentTextBox.SelectedText.Length == 0)
            {
                CallBackFocusPrevious(currentTextBox, false);
            }
        }

        private void TryMoveToPreviousTextBox()
        {
            var currentTextBox = FocusManager.GetFocusedElement(this) as TextBox;

            if (currentTextBox != null && currentTextBox.CaretIndex == 0)
            {
                CallBackFocusPrevious(currentTextBox, false);
            }
        }

        private bool IsAtEndOfTextBox()
        {
            var textBox = FocusManager.GetFocusedElement(this) as TextBox;

            return textBox != null && textBox.CaretIndex == 3;
        }

        private void TryMoveToNextIfAtEndOfTextBox()
        {
            var currentTextBox = FocusManager.GetFocusedElement(this) as TextBox;

            if (currentTextBox != null && currentTextBox.CaretIndex == currentTextBox.Text.Length)
            {
                CallForwardFocusNext(currentTextBox, false);
            }
        }

        /// <summary>
        /// Before leaving, an empty box becomes "0" and a number is rewritten through int parsing,
        /// e.g. "007" becomes "7". Each rewrite raises TextChanged again.
        /// </summary>
        private void CallBackFocusPrevious(TextBox currentTextbox, bool selectAll)
        {
            if (currentTextbox.Text == string.Empty)
            {
                currentTextbox.Text = "0";
            }

            if (int.TryParse(currentTextbox.Text, out int value))
            {
                currentTextbox.Text = value.ToString();
            }

            if (currentTextbox != _ip1)
            {
                // The index is taken before focus moves, while currentTextbox is still the box
                // being left.
                int nextTextBoxIndex = _textBoxes.FindIndex(e => e == currentTextbox) - 1;
                currentTextbox.SelectionLength = 0;
                currentTextbox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
                // Puts the caret at the end of the previous box, so Left and Backspace continue
                // from there. selectAll then selects its whole text instead.
                _textBoxes[nextTextBoxIndex].CaretIndex = _textBoxes[nextTextBoxIndex].Text.Length;

                if (selectAll)
                {
                    // Read again because MoveFocus has changed the focused element.
                    currentTextbox = FocusManager.GetFocusedElement(this) as TextBox;
                    currentTextbox.SelectAll();
                }
            }
        }

        private void CallForwardFocusNext(TextBox currentTextbox, bool selectAll)
        {
            if (currentTextbox.Text == string.Empty)
            {
                currentTextbox.Text = "0";
            }

            if (int.TryParse(currentTextbox.Text, out int value))
            {
                currentTextbox.Text = value.ToString();
            }

            // From _ip4 the box is only normalized; focus does not move.
            if (currentTextbox != _ip4)
            {
                currentTextbox.SelectionLength = 0;
                currentTextbox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));

                if (selectAll)
                {
                    currentTextbox = FocusManager.GetFocusedElement(this) as TextBox;
                    currentTextbox.SelectAll();
                }
            }
        }

        /// <summary>
        /// Only Unicode text that int.TryParse accepts may be pasted. "12" passes, "1.2" is
        /// cancelled, and MaxLength still caps the box at three characters.
        /// </summary>
        private void paste_Event(object sender, DataObjectPastingEventArgs e)
        {
            bool isText = e.SourceDataObject.GetDataPresent(DataFormats.UnicodeText, true);

            if (isText == false) e.CancelCommand();
            else
            {
                var text = e.SourceDataObject.GetData(DataFormats.UnicodeText) as string;

                if (int.TryParse(text, out int n) == false) e.CancelCommand();
            }
        }

        private void IPTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            var regex = new Regex("[^0-9]+"); //regex that matches disallowed text
            e.Handled = regex.IsMatch(e.Text);
        }

        #endregion
    }
}
