/*
 * Exposes a DevExpress bar edit item through the virtual text box interface, working only by
 * reflection on named properties. Text operations read and write the item's EditValue, while
 * maximum length, read-only and password settings live on the repository item reached through its
 * Edit property. Every operation first resolves the ObjectUri id in VerifyEditItem, which throws
 * when the broker has no object. Repository accessors instead return -1, false or '\0' when Edit
 * cannot be read, and setters silently do nothing. Subscribing hooks EditValueChanged on a
 * repository text edit so that each change is raised as a TextChanged event for that object's
 * broker id.
 */
using System;
using System.Reflection;
using Torrovio.Interop;
using Torrovio.Remoting;
using RaltaRix.Translators.DotNet.Virtual;
using RaltaRix.Virtual.Interfaces;

using Translators.DotNet.Common;

namespace RaltaRix.Translators.DotNet.DevExpress
{
	using TraceLevel = Torrovio.Interop.TraceLevel;
	public class BarEditItemTranslator : BarItemTranslator, IVirtualTextBox
	{
		#region Consts
		/// <summary>
		/// Bar Edit Item class
		/// </summary>
		public const string BAR_EDIT_ITEM_CLASS = "DevExpress.XtraBars.BarEditItem";
		/// <summary>
		/// Only repository items of exactly this type get the EditValueChanged hook and are
		/// forwarded by OnValueChanged.
		/// </summary>
		private const string REPOSITORY_ITEM_TEXT_EDIT_CLASS = "DevExpress.XtraEditors.Repository.RepositoryItemTextEdit";
		private const string TRANSLATOR = "BarEditItemTranslator";
		/// <summary>
		/// Format arguments are the calling method name, then the property or type that failed.
		/// </summary>
		private const string LOG_MESSAGE_FAILED_TO_GET = "BarEditItemTranslator.{0}: Failed to get {1}";
		private const string LOG_MESSAGE_FAILED_TO_SET = "BarEditItemTranslator.{0}: Failed to set {1}";
		#endregion // Consts

		public BarEditItemTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService)
			: base(virtualBroker, invokeManagementService) { }

		/// <summary>
		/// Determines whether the translator supports all methods contained by the object.
		/// </summary>
		/// <param name="o">The object to check.</param>
		/// <returns><see cref="bool" /> indicates whether the translator supports the given object.</returns>
		public override bool Supports(object o)
		{
			if (o.GetType().FullName.Equals(BAR_EDIT_ITEM_CLASS))
			{
				ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, $"{TRANSLATOR}.Supports: {o.GetType()} in {o.GetType().Module.Name}");
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns the type name of the interface the given object implements for the virtual method framework
		/// </summary>
		/// <param name="o">The object</param>
		/// <returns>Type string name</returns>
		public override string VirtualInterfaceTypeName(object o)
		{
			// Unlike Supports, this returns the text box interface name for any object without
			// checking its type.
			return $"{typeof(IVirtualTextBox).FullName}, {typeof(IVirtualTextBox).Assembly.GetName().Name}";
		}

		/// <summary>
		/// Returns the type name of the object that implements the interface for the given object for the virtual method framework
		/// </summary>
		/// <param name="o">The object</param>
		/// <returns>Type string name</returns>
		public override string TargetTypeName(object o)
		{
			// Returned unconditionally, like VirtualInterfaceTypeName, even for unsupported
			// objects.
			return "RaltaRix.Adapters.Virtual.VirtualTargets.VirtualTextBox, RaltaRix.Adapters.Virtual";
		}

		/// <summary>
		/// Retrieves the text associated with the <see cref="BarEditItem" />.
		/// </summary>
		/// <param name="o"></param>
		/// <returns>The text associated with the control.</returns>
		public override string GetText(ref ObjectUri o)
		{
			object editItem = VerifyEditItem(o, "GetText");
			// A missing or null EditValue comes back as an empty string, because GetEditValue
			// converts with Convert.ToString.
			return GetEditValue(editItem);
		}

		/// <summary>
		/// Sets the text associated with the <see cref="BarEditItem" />.  This functions as a wrapper to set the <see cref="BarEditItem.EditValue" /> property.
		/// </summary>
		/// <param name="o"></param>
		/// <param name="value"></param>
		public override void SetText(ref ObjectUri o, string value)
		{
			object editItem = VerifyEditItem(o, "SetText");
			// The string is assigned as is; a failed assignment is only traced, so callers cannot
			// tell it failed.
			if (!editItem.SetProperty(value, null, "EditValue"))
			{
				ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_SET, "SetText", "EditValue");
			}
		}

		/// <summary>
		/// Retrieves the maximum allowable length.
		/// </summary>
		/// <param name="o"></param>
		/// <returns>The text length.</returns>
		public int GetMaxLength(ref ObjectUri o)
		{
			object item = GetRepositoryItem(o, "GetMaxLength");
			// -1 is the sentinel for "repository item unavailable", also used when MaxLength
			// itself cannot be read.
			if (item == null)
				return -1;

			if (!item.GetProperty(null, "MaxLength", out object value) || value == null)
			{
				ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, "GetMaxLength", "MaxLength");
				return -1;
			}

			// The boxed property value is converted, so any numeric type convertible to int is
			// accepted.
			return Convert.ToInt32(value);
		}

		/// <summary>
		/// Sets the maximum allowable length.
		/// </summary>
		/// <param name="o"></param>
		/// <param name="value">The text length.</param>
		public void SetMaxLength(ref ObjectUri o, int value)
		{
			object item = GetRepositoryItem(o, "SetMaxLength");
			if (item == null)
				return;

			if (!item.SetProperty(value, null, "MaxLength"))
			{
				ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_SET, "SetMaxLength", "MaxLength");
			}
		}

		/// <summary>
		/// Retrieves a value indicating whether the control is read-only.
		/// </summary>
		/// <param name="o"></param>
		/// <returns><see langword="true" /> if read-only; otherwise, <see langword="false" />.</returns>
		public bool GetReadOnly(ref ObjectUri o)
		{
			object item = GetRepositoryItem(o, "GetReadOnly");
			if (item == null)
				return false;

			if (!item.GetProperty(null, "ReadOnly", out object value) || value == null)
			{
				ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, "GetReadOnly", "ReadOnly");
				return false;
			}

			// A repository item without a readable ReadOnly property reports false, the same as an
			// editable one.
			return Convert.ToBoolean(value);
		}

		/// <summary>
		/// Sets a value indicating whether the control is read-only.
		/// </summary>
		/// <param name="o"></param>
		/// <param name="value"><see langword="true" /> if read-only; otherwise, <see langword="false" />.</param>
		public void SetReadOnly(ref ObjectUri o, bool value)
		{
			object item = GetRepositoryItem(o, "SetReadOnly");
			if (item == null)
				return;

			if (!item.SetProperty(value, null, "ReadOnly"))
			{
				ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_SET, "SetReadOnly", "ReadOnly");
			}
		}

		/// <summary>
		/// Retrieves the number of characters in the typed or pasted text in the control.
		/// </summary>
		/// <param name="o"></param>
		/// <returns>The number of characters in the text.</returns>
		public int GetTextLength(ref ObjectUri o)
		{
			// This throws when the id is unknown, while the repository-based getters return
			// defaults instead.
			object editItem = VerifyEditItem(o, "GetTextLength");

			string value = GetEditValue(editItem);
			// GetEditValue never yields null, so a missing value lands here; for EditValue "abc"
			// the result is 3.
			if (value == string.Empty)
				return 0;

			return value.Length;
		}

		/// <summary>
		/// Appends text to the current text of a text box.
		/// </summary>
		/// <param name="o"></param>
		/// <param name="text">The text to append to the current text box.</param>
		public void AppendText(ref ObjectUri o, string text)
		{
			object editItem = VerifyEditItem(o, "AppendText");

			// Read-modify-write of the whole value: "ab" plus "cd" stores "abcd", and a null text
			// appends nothing.
			var value = GetEditValue(editItem);
			string newVal = value + text;

			// The concatenated string replaces EditValue even if it previously held a non-string
			// value.
			if (!editItem.SetProperty(newVal, null, "EditValue"))
			{
				ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_SET, "AppendText", "EditValue");
			}
		}

		/// <summary>
		/// Clears all text from the text box control.
		/// </summary>
		/// <param name="o"></param>
		public void Clear(ref ObjectUri o)
		{
			object editItem = VerifyEditItem(o, "Clear");

			// Clearing stores an empty string rather than null.
			if (!editItem.SetProperty(string.Empty, null, "EditValue"))
			{
				ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_SET, "Clear", "EditValue");
			}
		}

		/// <summary>
		/// Retrieves a value indicating whether to display <see langword="PasswordChar" /> when a password is entered into the control
		/// </summary>
		/// <param name="o"></param>
		/// <returns>true or false</returns>
		public bool GetIsPassword(ref ObjectUri o)
		{
			object item = GetRepositoryItem(o, "GetIsPassword");
			if (item == null)
				return false;

			// The password flag maps to the repository item's UseSystemPasswordChar property, not
			// to PasswordChar.
			if (!item.GetProperty(null, "UseSystemPasswordChar", out object value) || value == null)
			{
				ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, "GetIsPassword", "UseSystemPasswordChar");
				return false;
			}

			return Convert.ToBoolean(value);
		}

		/// <summary>
		/// Sets a value indicating whether to display <see langword="PasswordChar" /> when a password is entered into the control
		/// </summary>
		/// <param name="o"></param>
		/// <param name="value">true or false</param>
		public void SetIsPassword(ref ObjectUri o, bool value)
		{
			object item = GetRepositoryItem(o, "SetIsPassword");
			if (item == null)
				return;

			if (!item.SetProperty(value, null, "UseSystemPasswordChar"))
			{
				ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_SET, "SetIsPassword", "UseSystemPasswordChar");
			}
		}

		/// <summary>
		/// Gets the character used to mask characters of a password in a text box control.
		/// </summary>
		/// <param name="o"></param>
		/// <returns></returns>
		public char GetPasswordChar(ref ObjectUri o)
		{
			object item = GetRepositoryItem(o, "GetPasswordChar");
			// '\0' stands for "no mask character", and is also returned when the item or property
			// is unavailable.
			if (item == null)
				return '\0';

			if (!item.GetProperty(null, "PasswordChar", out object value) || value == null)
			{
				ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, "GetPasswordChar", "PasswordChar");
				return '\0';
			}

			// Convert.ToChar accepts a char or a numeric code in range; other values throw.
			return Convert.ToChar(value);
		}

		/// <summary>
		/// Sets the character used to mask characters of a password in a text box control.
		/// </summary>
		/// <param name="o"></param>
		/// <param name="value"></param>
		public void SetPasswordChar(ref ObjectUri o, char value)
		{
			object item = GetRepositoryItem(o, "SetPasswordChar");
			if (item == null)
				return;

			if (!item.SetProperty(value, null, "PasswordChar"))
			{
				ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_SET, "SetPasswordChar", "PasswordChar");
			}
		}

		/// <summary>
		/// Subscribes to various events concerning the current object type.
		/// </summary>
		/// <param name="o"></param>
		public override void SubscribeToEvents(object o)
		{
			// Base subscriptions run first and for every object; only the exact repository text
			// edit type gets the extra handler.
			base.SubscribeToEvents(o);
			if (o != null)
			{
				var typeName = o.GetType().FullName;
				if (typeName.Equals(REPOSITORY_ITEM_TEXT_EDIT_CLASS))
				{
					// GetEvent looks up the public event by name on the runtime type.
					EventInfo ei = o.GetType().GetEvent("EditValueChanged");
					if (ei == null)
					{
						ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "BarEditItemTranslator.SubscribeToEvents: failed to get EditValueChanged event");
						return;
					}

					// The Action supplies a target and MethodInfo for this instance's
					// OnValueChanged, which CreateDelegate rebinds to the event's own handler
					// type, because an Action cannot be added to the event directly.
					Action<object, System.EventArgs> del = OnValueChanged;
					Delegate handler = Delegate.CreateDelegate(ei.EventHandlerType, del.Target, del.Method);
					if (handler == null)
					{
						ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "BarEditItemTranslator.SubscribeToEvents: failed to create EditValueChanged delegate");
						return;
					}

					// Each call adds another handler, so subscribing the same object twice raises
					// TextChanged twice per change.
					ei.AddEventHandler(o, handler);
				}
			}
		}

		/// <summary>
		/// Unsubscribes from a previously subcribed object type.
		/// </summary>
		/// <param name="o"></param>
		public override void UnSubscribeToEvents(object o)
		{
			base.UnSubscribeToEvents(o);
			if (o != null)
			{
				var typeName = o.GetType().FullName;
				if (typeName.Equals(REPOSITORY_ITEM_TEXT_EDIT_CLASS))
				{
					EventInfo ei = o.GetType().GetEvent("EditValueChanged");
					if (ei != null)
					{
						Action<object, System.EventArgs> del = OnValueChanged;
						// A freshly built delegate removes the earlier one because delegates with
						// the same target and method compare equal.
						Delegate handler = Delegate.CreateDelegate(ei.EventHandlerType, del.Target, del.Method);
						if (handler != null)
						{
							ei.RemoveEventHandler(o, handler);
						}
					}
				}
			}
		}

		/// <summary>
		/// Helper function for event handling
		/// </summary>
		private void OnValueChanged(object sender, System.EventArgs e)
		{
			// Exceptions are traced instead of propagating into the code that raised
			// EditValueChanged.
			try
			{
				if (sender != null)
				{
					var typeName = sender.GetType().FullName;
					// The sender is checked again because the handler receives whatever object
					// raised the event.
					if (typeName.Equals(REPOSITORY_ITEM_TEXT_EDIT_CLASS))
					{
						// The repository item's broker id, not the bar edit item's, is sent with
						// the TextChanged event name.
						ThrowEvent(Broker.GetObjectId(sender), "TextChanged");
					}
				}
			}
			catch (Exception ex)
			{
				ScoutInterop.TraceException(TraceSource.Framework, ex);
			}
		}

		/// <summary>
		/// Verifies the repository item and returns it if it is not null
		/// </summary>
		/// <param name="o"></param>
		/// <param name="methodName"></param>
		/// <returns></returns>
		private object GetRepositoryItem(ObjectUri o, string methodName)
		{
			// Unknown ids throw here before any default can be returned.
			object editItem = VerifyEditItem(o, methodName);

			// Edit holds the repository item that carries MaxLength, ReadOnly and password
			// settings.
			if (!editItem.GetProperty(null, "Edit", out object item) || item == null)
			{
				ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, "GetRepositoryItem", "Edit");
				return null;
			}

			// The runtime type is traced at verbose level, so the concrete repository item type
			// shows up when a property lookup fails.
			ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, $"BarEditItemTranslator.GetRepositoryItem: RepositoryItem type: {item.GetType().FullName}");

			return item;
		}

		/// <summary>
		/// Helper function for returning the edit value.
		/// </summary>
		private string GetEditValue(object editItemObj)
		{
			// A failed read is only traced; value stays null and the conversion below turns it
			// into an empty string.
			if (!editItemObj.GetProperty(null, "EditValue", out object value) || value == null)
			{
				ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, "GetEditValue", "EditValue");
			}

			return Convert.ToString(value);
		}

		/// <summary>
		/// Verifies the BarEditItem retrieved from the object Uri and returns it.
		/// </summary>
		/// <param name="o">Object Uri</param>
		/// <param name="methodName">Calling method name</param>
		/// <returns>BarEditItem object</returns>
		private object VerifyEditItem(ObjectUri o, string methodName)
		{
			// Every translator operation resolves its target here, so the broker id must still map
			// to a live object.
			object editItem = Broker.GetObjectFromId(o.Id);
			if (editItem == null)
			{
				ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, LOG_MESSAGE_FAILED_TO_GET, methodName, BAR_EDIT_ITEM_CLASS);
				// An unresolved id is reported as ArgumentNullException on o, after an error trace
				// naming the calling method.
				throw new ArgumentNullException(nameof(o));
			}

			return editItem;
		}
	}
}
