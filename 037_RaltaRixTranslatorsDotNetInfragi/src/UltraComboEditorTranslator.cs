/*
 * Exposes a combo-editor control as a virtual combo box and extended list control. After Supports
 * matches the type named in ULTRA_COMBO_TYPE, each accessor resolves the control through
 * VerifyUltraCombo. List operations read its Items collection through GetUltraComboItems and
 * identify items by their DisplayText, while the Ex selection methods use each item's ToString.
 * The control's SelectionChanged event is hooked by reflection and forwarded as
 * SelectedIndexChanged via ThrowEvent, and the interface's own SelectedIndexChanged accessors do
 * nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;

using Torrovio.Remoting;
using Torrovio.Interop;

using Translators.DotNet.Common;
using RaltaRix.Virtual.Interfaces;
using RaltaRix.Translators.DotNet.Virtual;
using RaltaRix.Translators.DotNet.WindowsForms;

namespace RaltaRix.Translators.DotNet.Infragistics
{
	using TraceLevel = Torrovio.Interop.TraceLevel;
	public class UltraComboEditorTranslator : BaseControlTranslator, IVirtualComboBox, IVirtualListControl, IVirtualControl, IVirtualListControlEx
	{
		const string LOG_MESSAGE = "UltraComboEditorTranslator.{0}: Failed to get {1}";
		const string ULTRA_COMBO_TYPE = "Infragistics.Win.UltraWinEditors.UltraComboEditor";

		public UltraComboEditorTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService)
			: base(virtualBroker, invokeManagementService) {}

		public override bool Supports(object o)
		{
			if (o == null)
				return false;

			if (Utilities.IsSubclassOf(o.GetType(), ULTRA_COMBO_TYPE))
			{
				ScoutInterop.Trace(TraceSource.All, TraceLevel.Info, "UltraComboEditorTranslator.Supports: {0} in {1}", o.GetType(), o.GetType().Module.Name);
				return true;
			}

			return false;
		}

		public override string VirtualInterfaceTypeName(object o)
		{
			// Two assembly-qualified interface names joined by '|', so a supported combo is
			// advertised under both interfaces.
			if (Supports(o))
				return "RaltaRix.Virtual.Interfaces.IVirtualListControlEx, RaltaRix.Virtual.Interfaces" +
					"|RaltaRix.Virtual.Interfaces.IVirtualComboBox, RaltaRix.Virtual.Interfaces";

			return string.Empty;
		}

		public override string TargetTypeName(object o)
		{
			if (Supports(o))
				return "RaltaRix.Adapters.Virtual.VirtualTargets.VirtualComboBoxEx, RaltaRix.Adapters.Virtual";

			return string.Empty;
		}

		/// <summary>
		/// Returns -1 when Items cannot be read or is not an IList, which keeps that case apart
		/// from 0 for an empty list.
		/// </summary>
		public virtual int GetCount(ref ObjectUri o)
		{
			object ultraCombo = VerifyUltraCombo(o, "GetCount");

			IList items;
			if (GetUltraComboItems(ultraCombo, out items))
			{
				return (items.Count);
			}

			return -1;
		}

		/// <summary>
		/// Items whose DisplayText cannot be read are logged and skipped, and a null DisplayText
		/// becomes an empty string. With three items where the second is unreadable, the result
		/// holds two strings, so its positions need not match the control's indexes.
		/// </summary>
		public virtual string[] GetItems(ref ObjectUri o)
		{
			object ultraCombo = VerifyUltraCombo(o, "GetItems");

			IList items;
			if (!GetUltraComboItems(ultraCombo, out items))
			{
				return new string[0];
			}

			ArrayList strings = new ArrayList();

			foreach (object item in items)
			{
				object diplayText;
				if (!Utilities.GetProperty(item, null, "DisplayText", out diplayText))
				{
					ScoutInterop.Trace(TraceSource.All, TraceLevel.Warning, LOG_MESSAGE, "GetItems", "'DisplayText'");
				}
				else if (diplayText == null)
				{
					strings.Add(string.Empty);
				}
				else
				{
					// The cast requires DisplayText to be a string; any other type throws
					// InvalidCastException.
					strings.Add((string)diplayText);
				}
			}

			string[] result = new string[strings.Count];
			strings.CopyTo(result);
			return result;
		}

		/// <summary>
		/// A failed or null read is logged and reported as -1.
		/// </summary>
		public virtual int GetSelectedIndex(ref ObjectUri o)
		{
			object ultraCombo = VerifyUltraCombo(o, "GetSelectedIndex");

			object selectedIndex;
			if (!Utilities.GetProperty(ultraCombo, null, "SelectedIndex", out selectedIndex) ||
				selectedIndex == null)
			{
				ScoutInterop.Trace(TraceSource.All, TraceLevel.Warning, LOG_MESSAGE, "GetSelectedIndex", "'SelectedIndex'");
				return -1;
			}

			return (int)selectedIndex;
		}

		public virtual void SetSelectedIndex(ref ObjectUri o, int index)
		{
			object ultraCombo = VerifyUltraCombo(o, "SetSelectedIndex");

            if (!Utilities.SetProperty(ultraCombo, index, null, "SelectedIndex"))
            {
                ScoutInterop.Trace(TraceSource.All, TraceLevel.Warning, "UltraComboEditorTranslator.SetSelectedIndex: Failed to set 'SelectedIndex'");
            }
		}

		/// <summary>
		/// Add and remove discard their handlers; change notifications reach clients only through
		/// ThrowEvent in OnSelectionChanged.
		/// </summary>
		public virtual event VirtualEventDelegate SelectedIndexChanged { add { /* EMPTY */ } remove { /* EMPTY */ } }

		/// <summary>
		/// The text is the selected item's DisplayText; no selection, an unreadable DisplayText and
		/// a null DisplayText all yield an empty string.
		/// </summary>
		public override string GetText(ref ObjectUri o)
		{
			object ultraCombo = VerifyUltraCombo(o, "GetText");

			object selectedItem;
			if (!Utilities.GetProperty(ultraCombo, null, "SelectedItem", out selectedItem) ||
				selectedItem == null)
			{
				ScoutInterop.Trace(TraceSource.All, TraceLevel.Warning, LOG_MESSAGE, "GetText", "'SelectedItem'");
				return string.Empty;
			}

			object displayText;
			if (!Utilities.GetProperty(selectedItem, null, "DisplayText", out displayText))
			{
				ScoutInterop.Trace(TraceSource.All, TraceLevel.Warning, LOG_MESSAGE, "GetText", "'DisplayText'");
				return string.Empty;
			}
			
			if (displayText == null)
				return string.Empty;

			return (string)displayText;
		}

		/// <summary>
		/// Selects the first item whose DisplayText equals value under a case-sensitive
		/// string.Compare, so "Red" does not select "red". If nothing matches, the selection is
		/// left as it was and nothing is logged.
		/// </summary>
		public override void SetText(ref ObjectUri o, string value)
		{
			object ultraCombo = VerifyUltraCombo(o, "SetText");

			IList items;
			if (!GetUltraComboItems(ultraCombo, out items))
			{
				return;
			}

			foreach (object item in items)
			{
				object diplayText;
				if (!Utilities.GetProperty(item, null, "DisplayText", out diplayText) ||
					diplayText == null)
				{
					ScoutInterop.Trace(TraceSource.All, TraceLevel.Warning, LOG_MESSAGE, "SetText", "'DisplayText'");
				}
				else if (string.Compare((string)diplayText, value) == 0)
				{
					if (Utilities.SetProperty(ultraCombo, item, null, "SelectedItem"))
					{
						break;
					}

					// After a failed write the loop stops without trying later items that might
					// also match.
					ScoutInterop.Trace(TraceSource.All, TraceLevel.Warning, "UltraComboEditorTranslator.SetText: Failed to set 'SelectedItem'");
					return;
				}
			}
		}

		#region IVirtualListControlEx

		public int GetCountEx(ref ObjectUri o)
		{
			return GetCount(ref o);
		}

		/// <summary>
		/// Copies a slice of GetItems: with items a,b,c,d, startIndex 1 and count 2 give b,c. The
		/// range must lie within GetItems' result, which can be shorter than GetCount, or
		/// Array.Copy throws ArgumentException.
		/// </summary>
		public string[] GetItemsEx(ref ObjectUri o, int startIndex, int count)
		{
			string[] items = GetItems(ref o);
			string[] retItems = new string[count];
			Array.Copy(items, startIndex, retItems, 0, count);
			return retItems;
		}

		/// <summary>
		/// Uses the selected item's ToString rather than its DisplayText, so the result can differ
		/// from GetText.
		/// </summary>
		public string GetSelectedItemEx(ref ObjectUri o)
		{
			object ultraCombo = VerifyUltraCombo(o, "GetSelectedItemsEx");
			if (ultraCombo == null)
			{
				throw new ArgumentNullException("o");
			}

			object selectedItem;
			if (!Utilities.GetProperty(ultraCombo, null, "SelectedItem", out selectedItem) ||
				selectedItem == null)
			{
				ScoutInterop.Trace(TraceSource.All, TraceLevel.Warning, LOG_MESSAGE, "GetSelectedItemsEx", "'SelectedItem'");
				return string.Empty;
			}
			return selectedItem.ToString();
		}

		/// <summary>
		/// Compares each item's ToString and does not stop at the first match, so with duplicate
		/// strings every match is selected in turn and the last one remains. The result of
		/// SetProperty is ignored.
		/// </summary>
		public void SetSelectedItemEx(ref ObjectUri o, string value)
		{
			object ultraCombo = VerifyUltraCombo(o, "SetSelectedItemEx");
			if (ultraCombo == null)
			{
				throw new ArgumentNullException("o");
			}

			IList items;
			if (!GetUltraComboItems(ultraCombo, out items))
			{
				return;
			}

			foreach (object item in items)
			{
				if (item.ToString().Equals(value))
				{
					Utilities.SetProperty(ultraCombo, item, null, "SelectedItem");
				}
			}
		}

		#endregion

		/// <summary>
		/// The virtual SelectedIndexChanged is driven by the control's SelectionChanged event. If
		/// that event is missing, a warning is logged and no hook is added.
		/// </summary>
		public override void SubscribeToEvents(object o)
		{
			base.SubscribeToEvents(o);
			if (o == null || !Utilities.IsSubclassOf(o.GetType(), ULTRA_COMBO_TYPE))
			{
				return;
			}

			EventInfo eventInfo = o.GetType().GetEvent("SelectionChanged");
			if (eventInfo == null)
			{
				ScoutInterop.Trace(TraceSource.All, TraceLevel.Warning, LOG_MESSAGE, "SubscribeToEvents", "'SelectionChanged', event will not fire");
				return;
			}

			Action<object, EventArgs> adapter = this.OnSelectionChanged;
			Delegate handler = Delegate.CreateDelegate(eventInfo.EventHandlerType, adapter.Target, adapter.Method);
			if (handler == null)
			{
				ScoutInterop.Trace(TraceSource.All, TraceLevel.Warning, LOG_MESSAGE, "SubscribeToEvents", "converted event handler, event will not fire");
				return;
			}

			eventInfo.AddEventHandler(o, handler);
		}

		/// <summary>
		/// Mirrors SubscribeToEvents without logging: unsupported objects, a missing event or an
		/// unbound delegate simply return.
		/// </summary>
		public override void UnSubscribeToEvents(object o)
		{
			base.UnSubscribeToEvents(o);
			if (o == null || !Utilities.IsSubclassOf(o.GetType(), ULTRA_COMBO_TYPE))
			{
				return;
			}

			EventInfo eventInfo = o.GetType().GetEvent("SelectionChanged");
			if (eventInfo == null)
				return;

			Action<object, EventArgs> adapter = this.OnSelectionChanged;
			Delegate handler = Delegate.CreateDelegate(eventInfo.EventHandlerType, adapter.Target, adapter.Method);
			if (handler == null)
			{
				return;
			}

			eventInfo.RemoveEventHandler(o, handler);
		}

		/// <summary>
		/// Raises SelectedIndexChanged only while an item is selected, so clearing the selection
		/// sends no notification. All exceptions are traced rather than rethrown.
		/// </summary>
		void OnSelectionChanged(object sender, EventArgs e)
		{
			try
			{
				if (sender != null && Utilities.IsSubclassOf(sender.GetType(), ULTRA_COMBO_TYPE))
				{
					object selectedItem;
					if (!Utilities.GetProperty(sender, null, "SelectedItem", out selectedItem))
					{
						ScoutInterop.Trace(TraceSource.All, TraceLevel.Warning, LOG_MESSAGE, "OnSelectionChanged", "'SelectedItem'");
						return;
					}
					if (selectedItem != null)
					{
						ThrowEvent(this.Broker.GetObjectId(sender), "SelectedIndexChanged");
					}
				}
			}
			catch (Exception exc) { ScoutInterop.TraceException(TraceSource.All, exc); }
		}

		object VerifyUltraCombo(ObjectUri o, string methodName)
		{
			object ultraCombo = this.Broker.GetObjectFromId(o.Id);
			if (ultraCombo == null)
			{
				ScoutInterop.Trace(TraceSource.All, TraceLevel.Error, LOG_MESSAGE, methodName, "UltraComboEditor");
				throw new System.ArgumentNullException("o");
			}

			return ultraCombo;
		}

		/// <summary>
		/// Both failure paths, a missing or null Items value and a value that is not an IList, are
		/// logged, set items to null and return false. Callers then return -1, an empty array or
		/// nothing.
		/// </summary>
		bool GetUltraComboItems(object ultraCombo, out IList items)
		{
			object ultraComboItems;
			if (!Utilities.GetProperty(ultraCombo, null, "Items", out ultraComboItems) ||
				ultraComboItems == null)
			{
				ScoutInterop.Trace(TraceSource.All, TraceLevel.Warning, LOG_MESSAGE, "GetUltraComboItems", "'Items'");
				items = null;
				return false;
			}

			items = ultraComboItems as IList;
			if (items == null)
			{
				ScoutInterop.Trace(TraceSource.All, TraceLevel.Warning, LOG_MESSAGE, "GetUltraComboItems", "Items as IList");
				return false;
			}

			return true;
		}
	}
}
