/*
 * Turns the combo box's editable text box into a multi-line editor. On load it finds the
 * template's text box and lets it accept Return and wrap. The focus handlers show up to 10 lines
 * while it has focus and 3 otherwise. While the drop-down is closed, Ctrl+Return opens it and
 * plain Up/Down are re-sent to the text box as KeyDown. A wheel turn scrolls the text box while
 * its scrollbar can still move that way; otherwise it is passed to the parent.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Teldetix.Wpf;

namespace Teldetix.Ntable.MainWizard;

internal class AdditionInfoComboBox: Teldetix.Controls.ComboBoxWin8
{
	/// <summary>
	/// Set in Loaded. It is null before then, or if the template has no editable text box, and
	/// every handler checks it.
	/// </summary>
	private TextBox? _textBox;

//--------------------------------------------------------------------------------

	public AdditionInfoComboBox()
	{
		this.Loaded += this.AdditionInfoComboBox_Loaded;

		this.PreviewMouseWheel += this.AdditionInfoComboBox_PreviewMouseWheel;
	}

//--------------------------------------------------------------------------------

	protected override void OnPreviewKeyDown(KeyEventArgs e)
	{
		// The lambda returns true when it handled the key itself. Only otherwise does the base
		// ComboBox handler run.
		if (!AddIn.ExecSafe(() =>
		{
			// When the drop-down is open, or the text box has not been found yet, every key goes
			// to the base handler.
			if (!this.IsDropDownOpen && this._textBox != null)
			{
				Func<Key, Key, Boolean> isKeyDown = (lKey, rKey) =>
					Keyboard.IsKeyDown(lKey) || Keyboard.IsKeyDown(rKey);

				Boolean ctrlDown = isKeyDown(Key.LeftCtrl, Key.RightCtrl);
				Boolean altDown = isKeyDown(Key.LeftAlt, Key.RightAlt);
				Boolean winDown = isKeyDown(Key.LWin, Key.RWin);

				switch (e.Key)
				{
				case Key.Return:

					// Return without Ctrl is not marked handled, so the text box inserts a line
					// break (AcceptsReturn is set), but the base handler is still skipped.
					if (ctrlDown && !altDown && !winDown)
					{
						e.Handled = true;
						this.IsDropDownOpen = true;
					}

					return true;

				case Key.Up:
				case Key.Down:

					// With a modifier held, or with focus outside the text box, Up/Down also skip
					// the base handler but stay unhandled.
					if (!ctrlDown && !altDown && !winDown && this._textBox.IsKeyboardFocusWithin)
					{
						this.OnUpOrDownKey(e);
					}

					return true;
				}
			}

			return false;
		}))
		{
			base.OnPreviewKeyDown(e);
		}
	}

	private void OnUpOrDownKey(KeyEventArgs e)
	{
		// Marking the preview handled stops the original key, so a fresh KeyDown with the text box
		// as source is raised on it to let the text box act on the key.
		e.Handled = true;
		PresentationSource? source = PresentationSource.FromVisual(this);
		ContractLinq.AssumeNotNull(source);
		KeyEventArgs newKeyDownEvent = new KeyEventArgs(e.KeyboardDevice, source,
			e.Timestamp, e.Key)
		{
			RoutedEvent = UIElement.KeyDownEvent,
			Source = this._textBox,
		};
		this._textBox.RaiseEvent(newKeyDownEvent);
	}

//--------------------------------------------------------------------------------

	private void AdditionInfoComboBox_Loaded(object sender, RoutedEventArgs e)
	{
		AddIn.ExecIfPossibleSafeNoMessages(() =>
		{
			// Loaded can fire again when the control re-enters the tree, so the old handlers are
			// detached first to avoid attaching them twice.
			if (this._textBox != null)
			{
				this._textBox.GotFocus -= this.TextBox_GotFocus;
				this._textBox.LostFocus -= this.TextBox_LostFocus;
			}

			this._textBox = this.GetTemplateChild("PART_EditableTextBox") as TextBox;
			if (this._textBox != null)
			{
				this._textBox.AcceptsReturn = true;
				this._textBox.TextWrapping = TextWrapping.Wrap;
				this._textBox.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
				this._textBox.GotFocus += this.TextBox_GotFocus;
				this._textBox.LostFocus += this.TextBox_LostFocus;
			}
		});
	}

	private void TextBox_GotFocus(object sender, RoutedEventArgs e)
	{
		AddIn.ExecIfPossibleSafeNoMessages(() =>
		{
			if (this._textBox != null)
			{
				this._textBox.MaxLines = 10;
			}
		});
	}

	private void TextBox_LostFocus(object sender, RoutedEventArgs e)
	{
		AddIn.ExecIfPossibleSafeNoMessages(() =>
		{
			if (this._textBox != null)
			{
				this._textBox.MaxLines = 3;
			}
		});
	}

//--------------------------------------------------------------------------------

	private void AdditionInfoComboBox_PreviewMouseWheel(object sender,
		MouseWheelEventArgs e)
	{
		AddIn.ExecIfPossibleSafeNoMessages(() =>
		{
			DependencyObject? directlyOver = Mouse.DirectlyOver as DependencyObject;
			if (this._textBox == null || this.IsDropDownOpen)
			{
				return;
			}

			if (directlyOver != null)
			{
				ScrollBar? scrollBar = directlyOver.FindParent<ScrollBar>();
				if (scrollBar == null)
				{
					TextBox? textBox = directlyOver.FindParent<TextBox>();
					if (textBox != null && textBox.IsKeyboardFocusWithin)
					{
						scrollBar = textBox.FindVisualChild<ScrollBar>();
					}
				}

				if (scrollBar != null && scrollBar.IsVisible)
				{
					// Scrolls only if the bar is not already at its end in the wheel's direction,
					// allowing 1e-3: a positive Delta needs Value above Minimum, a negative Delta
					// needs Value below Maximum. With Value = Minimum = 0 and Delta = 120, nothing
					// scrolls and the wheel goes to the parent.
					if (scrollBar.Value - scrollBar.Minimum > 1e-3 && e.Delta > 0 ||
						scrollBar.Maximum - scrollBar.Value > 1e-3 && e.Delta < 0)
					{
						// The offset moves against Delta: an offset of 200 with Delta 120 becomes
						// 80.
						this._textBox.ScrollToVerticalOffset(this._textBox.VerticalOffset - e.Delta);
						e.Handled = true;
					}
				}
			}

			if (!e.Handled)
			{
				// The original event is marked handled and a copy is raised on the parent so the
				// enclosing element gets the wheel. If the parent is not a UIElement, the wheel is
				// dropped.
				e.Handled = true;
				MouseWheelEventArgs eventArgs = new MouseWheelEventArgs(e.MouseDevice,
					e.Timestamp, e.Delta)
				{
					RoutedEvent = UIElement.MouseWheelEvent,
					Source = sender,
				};
				(this.Parent as UIElement)?.RaiseEvent(eventArgs);
			}
		});
	}
}
