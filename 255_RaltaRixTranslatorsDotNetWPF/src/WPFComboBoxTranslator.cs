/*
 * Exposes a WPF ComboBox to the virtual broker, so that a caller holding an ObjectUri can read and
 * set its text, list its items, change the selection and open or close its drop-down. Each call
 * resolves the uri to the live ComboBox and throws ArgumentNullException when it is not one. Item
 * text comes from the item itself when it is a string, and otherwise from the first TextBlock of
 * its generated ComboBoxItem container. After SubscribeToEvents, selection changes are reported to
 * the broker as a "SelectedIndexChanged" event.
 */
using Torrovio.Interop;
using Torrovio.Remoting;
using RaltaRix.Adapters.DotNet.Interfaces;
using RaltaRix.Translators.DotNet.Virtual;
using RaltaRix.Translators.DotNet.WPF.Utilities;
using RaltaRix.Virtual.Interfaces;
using System;
using System.Linq;
using System.Windows.Controls;


namespace RaltaRix.Translators.DotNet.WPF
{
	public class WPFComboBoxTranslator : WPFItemsControlTranslator, IWPFComboBox, IVirtualComboBox, IVirtualListControlEx
	{
		#region Constructor/Destructor

		public WPFComboBoxTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService) : base(virtualBroker, invokeManagementService)
		{
		}
		#endregion

		#region ITranslator<object> Members

		/// <summary>
		/// Accepts any ComboBox instance, including subclasses of ComboBox, and rejects null and
		/// every other type.
		/// </summary>
		public override bool Supports(object o)
		{
			if (o == null)
				return false;

			if (o is ComboBox)
				return true;

			return false;
		}

		public override string VirtualInterfaceTypeName(object o)
		{
			// Both name methods return assembly-qualified type names for supported objects and an
			// empty string for anything else.
			if (Supports(o))
				return "RaltaRix.Adapters.DotNet.Interfaces.IWPFComboBox, RaltaRix.Adapters.DotNet.Interfaces";


			return string.Empty;
		}

		public override string TargetTypeName(object o)
		{
			if (Supports(o))
			{
				return "RaltaRix.Adapters.DotNet.WPF.ComboBox, RaltaRix.Adapters.DotNet";
			}

			return string.Empty;
		}

		public override string GetText(ref ObjectUri o)
		{
			var comboBox = GetUIElement<ComboBox>(o);
			if (comboBox == null)
				throw new ArgumentNullException("o");

			var text = string.Empty;
			// An editable box can hold typed text that matches no item, so its Text property is
			// read directly instead of the selected item.
			if (comboBox.IsEditable)
			{
				// The text that the user is typing.
				text = comboBox.Text;
			}
			else
			{
				// Try to get the text directly from the item.
				text = TextHelper.GetPrimaryTextFromItem(comboBox, comboBox.SelectedItem);
				// The fallback runs only when the selected item yields no primary text, for
				// example when it is a data object rather than a string.
				if (string.IsNullOrEmpty(text))
				{
					// Try to get the text from a TextBlock in the selected item.
					text = TextHelper.GetTextFromFirstTextBlock(comboBox);
				}
			}

			return text;
		}

		public override void SetText(ref ObjectUri o, string text)
		{
			var comboBox = GetUIElement<ComboBox>(o);
			if (comboBox == null)
				throw new ArgumentNullException("o");

			// Assigning Text does not search the items or check that the text matches one of them.
			comboBox.Text = text;
		}

		#endregion

		#region IVirtualComboBox Members

		public virtual int GetCount(ref ObjectUri o)
		{
			var comboBox = GetUIElement<ComboBox>(o);
			if (comboBox == null)
				throw new ArgumentNullException("o");

			// This counts the data items in the ItemCollection, whether or not they have been
			// rendered.
			return comboBox.Items.Count;
		}

		public event VirtualEventDelegate SelectedIndexChanged
		{
			add
			{
			}

			remove
			{
			}
		}

		public virtual string[] GetItems(ref ObjectUri o)
		{
			var comboBox = GetUIElement<ComboBox>(o);
			if (comboBox == null)
				throw new ArgumentNullException("o");

			// Note: An alternative to this method in the IComboBox interface is GetItemsEx, as long as a contiguous set of items are desired.
			//       The returned string items will have an index referencing them back onto the ItemCollection, which is used to locate
			//       the items in this method.  In WPF, the ItemCollection is the data source of the ComboBox, and the item text may not be
			//       available (or have a UI element associated with it) if the item data source does not support it, or the ComboBox has
			//       not rendered that item from the data source yet.

			var count = comboBox.Items.Count;
			var items = new string[count];
			for (int i = 0; i < count; i++)
			{
				// Get the text of this item.
				var text = comboBox.Items[i] as string ?? string.Empty;
				// Non-string items keep the empty string unless their container has been
				// generated, so an item that has not been rendered comes back as "".
				if (!(comboBox.Items[i] is string))
					GetItemText(comboBox, i, ref text);
				items[i] = text;
			}

			return items;
		}

		public virtual int GetSelectedIndex(ref ObjectUri o)
		{
			var comboBox = GetUIElement<ComboBox>(o);
			if (comboBox == null)
				throw new ArgumentNullException("o");

			return comboBox.SelectedIndex;
		}

		public virtual void SetSelectedIndex(ref ObjectUri o, int index)
		{
			var comboBox = GetUIElement<ComboBox>(o);
			if (comboBox == null)
				throw new ArgumentNullException("o");

			comboBox.SelectedIndex = index;
		}

		#endregion

		#region IVirtualListControlEx Members

		/// <summary>
		/// Gets the number of items in the control.
		/// </summary>
		/// <param name="o">The object uri.</param>
		/// <returns>The number of items in the control.</returns>
		public int GetCountEx(ref ObjectUri o)
		{
			return GetCount(ref o);
		}

		/// <summary>
		/// Gets the items in the control.
		/// </summary>
		/// <param name="o">The object uri.</param>
		/// <param name="startIndex">The start index.</param>
		/// <param name="count">The count, -1 signifies all items.</param>
		/// <returns>The items in the control.</returns>
		public string[] GetItemsEx(ref ObjectUri o, int startIndex, int count)
		{
			var items = GetItems(ref o);

			// A negative count means "to the end", for example 5 items with startIndex 2 and count
			// -1 gives count 3 and copies items 2 to 4; a non-negative count is passed on
			// unchanged.
			if (count < 0)
				count = Math.Max(0, items.Length - startIndex);

			var subsetItems = new string[count];
			Array.Copy(items, startIndex, subsetItems, 0, count);

			return subsetItems;
		}

		/// <summary>
		/// Gets the selected item in the control.
		/// </summary>
		/// <param name="o">The object uri.</param>
		/// <returns>The selected item, or null if no item is selected.</returns>
		public string GetSelectedItemEx(ref ObjectUri o)
		{
			// Get the combo box.
			var comboBox = GetUIElement<ComboBox>(o);
			if (comboBox == null)
				throw new ArgumentNullException("o");

			// Get the text of the object.
			var value = comboBox.SelectedItem;
			// A null selected item means nothing is selected, which is reported as null rather
			// than as an empty string.
			if (value == null)
				return null;

			var text = string.Empty;
			GetItemText(comboBox, value, ref text);
			return text;
		}

		/// <summary>
		/// Sets the selected item in the control.
		/// </summary>
		/// <param name="o">The object uri of the control.</param>
		/// <param name="value">The value, or null to select no item.</param>
		public void SetSelectedItemEx(ref ObjectUri o, string value)
		{
			// Get the combo box.
			var comboBox = GetUIElement<ComboBox>(o);
			if (comboBox == null)
				throw new ArgumentNullException("o");

			if (value == null)
			{
				// An index of -1 clears the selection, matching the null return of
				// GetSelectedItemEx.
				comboBox.SelectedIndex = -1;
				return;
			}

			// Get the items in the combo box.
			var items = comboBox.Items;

			// Look through each item for matching text.
			foreach (object item in items)
			{
				// Null items are skipped, and the comparison below is ordinal and case-sensitive;
				// the first item whose text matches is the one selected.
				if (item != null)
				{
					var text = string.Empty;
					GetItemText(comboBox, item, ref text);

					// If the text of the item matches the requested text.
					if (value.Equals(text, StringComparison.Ordinal))
					{
						// Get the index of this item and set the selected index.
						int index = comboBox.Items.IndexOf(item);
						// IndexOf returns the first item equal to this one, so among equal items
						// the earliest index is selected.
						comboBox.SelectedIndex = index;
						return;
					}
				}
			}

			// We should never get here because we should have found matching text within the items.
			var exception = new ArgumentException(string.Format("DotNet.WPF.WPFComboBoxTranslator.SetSelectedItemEx: Could not find item with the text {0}.", value));
			// The failure is traced before it is thrown, so it is logged even if the caller
			// catches the exception.
			ScoutInterop.TraceException(TraceSource.Exceptions, exception);
			throw exception;
		}

		/// <summary>
		/// Opens the control (makes it visible).
		/// </summary>
		/// <param name="o">The object uri.</param>
		public void Open(ref ObjectUri o)
		{
			// Lookup the given uri.
			ComboBox control = GetUIElement<ComboBox>(o);

			if (control == null)
				throw new ArgumentNullException("o");

			// Set the IsDropDownOpen to true to make the UI element visible.
			control.IsDropDownOpen = true;
		}

		/// <summary>
		/// Closes the control.
		/// </summary>
		/// <param name="o">The object uri.</param>
		public void Close(ref ObjectUri o)
		{
			// Lookup the given uri.
			ComboBox control = GetUIElement<ComboBox>(o);

			if (control == null)
				throw new ArgumentNullException("o");

			// Set the IsDropDownOpen to false to hide the drop-down.
			control.IsDropDownOpen = false;
		}
		#endregion

		#region CTranslatorBase Overrides
		public override void SubscribeToEvents(object o)
		{
			// The base subscription runs first, before the ComboBox-specific handler is attached.
			base.SubscribeToEvents(o);

			// Get the combo box.
			var comboBox = o as ComboBox;
			if (comboBox == null)
				throw new ArgumentNullException("o");

			comboBox.SelectionChanged += OnSelectionChanged;
		}

		public override void UnSubscribeToEvents(object o)
		{
			base.UnSubscribeToEvents(o);

			// Get the combo box.
			var comboBox = o as ComboBox;
			if (comboBox == null)
				throw new ArgumentNullException("o");

			// The handler is the same method group that was added, so the delegate matches and is
			// removed.
			comboBox.SelectionChanged -= OnSelectionChanged;
		}

		private void OnSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			// SelectionChanged is a routed event, so selection changes in nested selectors inside
			// the items also bubble up here; only those raised by a ComboBox are forwarded, under
			// the sender's broker id.
			if (e.OriginalSource is ComboBox)
				ThrowEvent(Broker.GetIdFromObject(sender), "SelectedIndexChanged");
		}
		#endregion

		#region Private Methods
		/// <summary>
		/// Gets the text from the item at the specified index in the combo box.
		/// </summary>
		/// <param name="comboBox">The combo box.</param>
		/// <param name="index">The index.</param>
		/// <param name="text">A place to store the text.</param>
		private void GetItemText(ComboBox comboBox, int index, ref string text)
		{
			// One way to get the text at an index in the combo box's items is to get the ITEM from the container generator.
			var container = comboBox.ItemContainerGenerator.ContainerFromIndex(index) as ComboBoxItem;
			// ContainerFromIndex gives null for items that have not been generated, and in that
			// case the caller's initial text is left unchanged.
			if (container != null)
			{
				// Get the text of the item from a TextBlock child element, if it exists.
				text = TextHelper.GetTextFromFirstTextBlock(container);
			}
		}

		/// <summary>
		/// Gets the text from the item in a combo box.
		/// </summary>
		/// <param name="comboBox">The combo box.</param>
		/// <param name="item">The item.</param>
		/// <param name="text">A place to store the text.</param>
		private void GetItemText(ComboBox comboBox, object item, ref string text)
		{
			// If the item is a string, then the text we want is the item.
			var value = item as string;
			if (value != null)
			{
				// String items are their own text and need no generated container.
				text = value;
				return;
			}

			// One way to get the text at an index in the combo box's items is to get the index FIRST, then search the generated UIElements.
			GetItemText(comboBox, comboBox.Items.IndexOf(item), ref text);
		}
		#endregion
	}
}
