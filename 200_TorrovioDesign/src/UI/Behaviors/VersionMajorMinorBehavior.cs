/*
 * Limits a TextBox to a major or major.minor number. Typed text and pasted text are checked
 * against one regex, and the space key is blocked. OnAttached adds the handlers and OnDetaching
 * removes them.
 */
using Microsoft.Xaml.Behaviors;
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Torrovio.Design.UI.Behaviors
{
	/// <summary>
	/// Preview validation behavior for textboxes where the content is modified.
	/// </summary>
	/// <seealso cref="Microsoft.Xaml.Behaviors.Behavior{System.Windows.Controls.TextBox}" />
	public class VersionMajorMinorBehavior : Behavior<TextBox>
	{
		/// <summary>
		/// Major is 1–5 digits with no leading zero, followed by an optional dot and 0–5 minor
		/// digits: "12.3" and "12." match, "012" and "1.2.3" don't.
		/// </summary>
		private readonly Regex mRegex = new Regex(@"^[1-9][0-9]{0,4}(\.[0-9]{0,5}){0,1}$");

		/// <inheritdoc cref="Behavior{T}.OnAttached" />
		protected override void OnAttached()
		{
			base.OnAttached();

			AssociatedObject.PreviewTextInput += OnPreviewTextInput;
			AssociatedObject.PreviewKeyDown += OnPreviewKeyDown;
			DataObject.AddPastingHandler(AssociatedObject, OnPasting);
		}

		/// <inheritdoc />
		protected override void OnDetaching()
		{
			AssociatedObject.PreviewTextInput -= OnPreviewTextInput;
			AssociatedObject.PreviewKeyDown -= OnPreviewKeyDown;
			DataObject.RemovePastingHandler(AssociatedObject, OnPasting);
			base.OnDetaching();
		}

		private void OnPasting(object sender, DataObjectPastingEventArgs e)
		{
			if (e.DataObject.GetDataPresent(DataFormats.Text))
			{
				string clipboardText = Convert.ToString(e.DataObject.GetData(DataFormats.Text));

				// Only the pasted text is checked, not the text it would produce once merged with
				// the existing content.
				if (!mRegex.IsMatch(clipboardText))
				{
					e.CancelCommand();
				}
			}
			else
			{
				// Pastes that contain no text are always cancelled.
				e.CancelCommand();
			}
		}

		private void OnPreviewTextInput(object sender, TextCompositionEventArgs e)
		{
			string text = AssociatedObject.Text;

			// When the box is empty or all its text is selected, the typed text replaces
			// everything, so it is checked on its own.
			if (string.IsNullOrEmpty(text) || AssociatedObject.SelectionLength == text.Length)
			{
				e.Handled = !mRegex.IsMatch(e.Text);
				return;
			}

			// Otherwise the insertion at the caret is simulated: "1" with the caret at the end
			// plus "." gives "1.", which passes.
			e.Handled = !mRegex.IsMatch(text.Insert(AssociatedObject.CaretIndex, e.Text));
		}

		private void OnPreviewKeyDown(object sender, KeyEventArgs e)
		{
			// Spaces are rejected at the key level, before any text check runs.
			if (e.Key == Key.Space)
			{
				e.Handled = true;
				return;
			}
		}

	}

}
