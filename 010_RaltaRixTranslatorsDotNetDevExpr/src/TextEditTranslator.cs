/*
 * Lets remote callers treat a control whose runtime type name is exactly the DevExpress TextEdit
 * as a virtual text box, reading and writing its text, max length and read-only state by object
 * id. Each text box member first turns the ObjectUri into the live control through the broker in
 * VerifyTextEdit. It then reads or writes properties by name through the Utilities reflection
 * helpers, logging and returning a fallback value when that fails. The password members are not
 * supported. SubscribeToEvents and UnSubscribeToEvents attach and detach OnTextChanged on the
 * control's TextChanged event through reflection, and OnTextChanged forwards each change as a
 * "TextChanged" event keyed by the sender's broker id.
 */
namespace RaltaRix.Translators.DotNet.DevExpress
{
	using TraceLevel = Torrovio.Interop.TraceLevel;
	public class TextEditTranslator : RaltaRix.Translators.DotNet.WindowsForms.BaseControlTranslator, RaltaRix.Virtual.Interfaces.IVirtualTextBox
	{
		private const string TEXT_EDIT = "DevExpress.XtraEditors.TextEdit";
		/// <summary>
		/// Format for failed lookups, where {0} is the calling method and {1} is what could not be
		/// read, e.g. "DevExpress.TextEditTranslator.GetMaxLength: Failed to get 'MaxLength'".
		/// </summary>
		private const string LOG_MESSAGE = "DevExpress.TextEditTranslator.{0}: Failed to get {1}";

		public TextEditTranslator(RaltaRix.Translators.DotNet.Virtual.CVirtualBroker virtualBroker, Torrovio.Remoting.IInvokeManagementService invokeManagementService) : base( virtualBroker,  invokeManagementService )
		{
		}

		public override bool Supports( object o )
		{
			// The full type name is compared exactly, so types derived from TextEdit do not match.
			// A null o throws here because GetType is called on it.
			if ( o.GetType().FullName == TEXT_EDIT )
			{
				Torrovio.Interop.ScoutInterop.Trace( Torrovio.Interop.TraceSource.Framework, Torrovio.Interop.TraceLevel.Verbose, "DevExpress.TextEditTranslator.Supports '{0}'", TEXT_EDIT );
				return true;
			}
			
			return false;
		}

		public override string VirtualInterfaceTypeName(object o)
		{
			if (Supports(o))
			{
				// Assembly-qualified name of the interface; unsupported objects get an empty
				// string instead.
				return "RaltaRix.Virtual.Interfaces.IVirtualTextBox,RaltaRix.Virtual.Interfaces";
			}

			return string.Empty;
		}

		public override string TargetTypeName(object o)
		{
			if (Supports(o))
			{
				return "RaltaRix.Adapters.Virtual.VirtualTargets.VirtualTextBox, RaltaRix.Adapters.Virtual";
			}

			return string.Empty;
		}

		#region IVirtualTextBox Members

		/// <summary>
		/// Not applicable for this control.
		/// </summary>
		/// <param name="o"></param>
		/// <returns></returns>
		public virtual bool GetIsPassword(ref RaltaRix.Virtual.Interfaces.ObjectUri o)
		{
			// Always reports a non-password field, while the other password members throw.
			return false;
		}

		/// <summary>
		/// Not applicable for this control.
		/// </summary>
		/// <param name="o"></param>
		/// <param name="value"></param>
		public virtual void SetIsPassword(ref RaltaRix.Virtual.Interfaces.ObjectUri o, bool value)
		{
			// Callers must be ready for NotSupportedException from this and the other password
			// members.
			throw new System.NotSupportedException();
		}

		/// <summary>
		/// Not applicable for this control.
		/// </summary>
		/// <param name="o"></param>
		/// <returns></returns>
		public virtual char GetPasswordChar(ref RaltaRix.Virtual.Interfaces.ObjectUri o)
		{
			throw new System.NotSupportedException();
		}

		/// <summary>
		/// Not applicable for this control.
		/// </summary>
		/// <param name="o"></param>
		/// <param name="value"></param>
		public virtual void SetPasswordChar(ref RaltaRix.Virtual.Interfaces.ObjectUri o, char value)
		{
			throw new System.NotSupportedException();
		}

		/// <summary>
		/// Gets the value of the <see cref="TextEdit.MaxLength"/> property.
		/// </summary>
		/// <param name="o"></param>
		/// <returns></returns>
		public virtual int GetMaxLength(ref RaltaRix.Virtual.Interfaces.ObjectUri o)
		{
			// VerifyTextEdit throws when the id resolves to nothing, so the fallback below only
			// covers a failed or null property read.
			var textEdit = VerifyTextEdit(o, "GetMaxLength");

			// Returns -1 when the read fails or yields null, so -1 means "unknown" to callers.
			if(!global::Translators.DotNet.Common.Utilities.GetProperty(textEdit, null, "MaxLength", out object value, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public, null, null) || value == null)
			{
				Torrovio.Interop.ScoutInterop.Trace( Torrovio.Interop.TraceSource.Framework, Torrovio.Interop.TraceLevel.Warning, LOG_MESSAGE, "GetMaxLength", "'MaxLength'" );
				return -1;
			}

			// Unboxing succeeds only if the boxed value is exactly an int; any other type throws
			// InvalidCastException.
			return (int)value;
		}

		/// <summary>
		/// Sets the value of the <see cref="TextEdit.MaxLength"/> property.
		/// </summary>
		/// <param name="o"></param>
		/// <param name="value"></param>
		public virtual void SetMaxLength(ref RaltaRix.Virtual.Interfaces.ObjectUri o, int value)
		{
			var textEdit = VerifyTextEdit(o, "SetMaxLength");

			// A failed write is only traced and the caller is not told.
			if(!global::Translators.DotNet.Common.Utilities.SetProperty(textEdit, value, null, "MaxLength"))
			{
				Torrovio.Interop.ScoutInterop.Trace( Torrovio.Interop.TraceSource.Framework, Torrovio.Interop.TraceLevel.Error, "TextEditTranslator.SetMaxLength: Failed to set 'MaxLength'" );
			}
		}

		/// <summary>
		/// Gets the value of the <see cref="TextEdit.IsReadOnly"/> property.
		/// </summary>
		/// <param name="o"></param>
		/// <returns></returns>
		public virtual bool GetReadOnly(ref RaltaRix.Virtual.Interfaces.ObjectUri o)
		{
			var textEdit = VerifyTextEdit(o, "GetReadOnly");
			
			if(!global::Translators.DotNet.Common.Utilities.GetProperty(textEdit, null, "IsReadOnly", out object value, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public, null, null) || value == null)
			{
				Torrovio.Interop.ScoutInterop.Trace( Torrovio.Interop.TraceSource.Framework, Torrovio.Interop.TraceLevel.Warning, LOG_MESSAGE, "GetReadOnly", "'IsReadOnly'" );
				// The failure fallback of false looks the same to callers as a control that is not
				// read-only.
				return false;
			}

			return (bool)value;
		}

		/// <summary>
		/// Sets the value of the <see cref="TextEdit.IsReadOnly"/> property.
		/// </summary>
		/// <param name="o"></param>
		/// <param name="value"></param>
		public virtual void SetReadOnly(ref RaltaRix.Virtual.Interfaces.ObjectUri o, bool value)
		{
			var textEdit = VerifyTextEdit(o, "SetReadOnly");

			if(!global::Translators.DotNet.Common.Utilities.SetProperty(textEdit, value, null, "IsReadOnly"))
			{
				Torrovio.Interop.ScoutInterop.Trace( Torrovio.Interop.TraceSource.Framework, Torrovio.Interop.TraceLevel.Error, "TextEditTranslator.SetReadOnly: Failed to set 'IsReadOnly'" );
			}
		}

		/// <summary>
		/// Gets the value of the <see cref="TextEdit.Text"/> property's length.
		/// </summary>
		/// <param name="o"></param>
		/// <returns></returns>
		public virtual int GetTextLength(ref RaltaRix.Virtual.Interfaces.ObjectUri o)
		{
			var textEdit = VerifyTextEdit(o, "GetTextLength");
			
			if(!global::Translators.DotNet.Common.Utilities.GetProperty(textEdit, null, "Text", out object text, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public, null, null) || text == null)
			{
				Torrovio.Interop.ScoutInterop.Trace( Torrovio.Interop.TraceSource.Framework, Torrovio.Interop.TraceLevel.Warning, LOG_MESSAGE, "GetTextLength", "'Text'" );
				return -1;
			}

			// The length comes from ToString, so "abc" gives 3 and empty text gives 0, while a
			// failed or null read gives -1.
			return text.ToString().Length;
		}

		/// <summary>
		/// Gets the value of the <see cref="TextEdit.Text"/> property and sets its value to its current value appended with <paramref name="text"/>.
		/// </summary>
		/// <param name="o"></param>
		/// <param name="text"></param>
		public virtual void AppendText(ref RaltaRix.Virtual.Interfaces.ObjectUri o, string text)
		{
			var textEdit = VerifyTextEdit(o, "AppendText");
			
			// Unlike GetTextLength, a null existing value is not rejected here, only a failed
			// read.
			if(!global::Translators.DotNet.Common.Utilities.GetProperty(textEdit, null, "Text", out object existingText, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public, null, null))
			{
				Torrovio.Interop.ScoutInterop.Trace( Torrovio.Interop.TraceSource.Framework, Torrovio.Interop.TraceLevel.Warning, LOG_MESSAGE, "AppendText", "'existingText'" );
				return;
			}

			// existingText is an object, so + concatenates its string form: "ab" plus "cd" gives
			// "abcd", and a null existing value gives just "cd". The read and the write are
			// separate reflection calls.
			if(!global::Translators.DotNet.Common.Utilities.SetProperty(textEdit, existingText + text, null, "Text"))
			{
				Torrovio.Interop.ScoutInterop.Trace( Torrovio.Interop.TraceSource.Framework, Torrovio.Interop.TraceLevel.Warning, "TextEditTranslator.AppendText: Failed to set 'Text'" );
			}
		}

		/// <summary>
		/// Sets the <see cref="TextEdit.Text"/> property to <see cref="string.Empty"/>.
		/// </summary>
		/// <param name="o"></param>
		public virtual void Clear(ref RaltaRix.Virtual.Interfaces.ObjectUri o)
		{
			var textEdit = VerifyTextEdit(o, "Clear");

			// Writes an empty string rather than null.
			if(!global::Translators.DotNet.Common.Utilities.SetProperty(textEdit, string.Empty, null, "Text"))
			{
				Torrovio.Interop.ScoutInterop.Trace( Torrovio.Interop.TraceSource.Framework, Torrovio.Interop.TraceLevel.Warning, "TextEditTranslator.Clear: Failed to set 'Text'" );
			}
		}

		/// <summary>
		/// Sets the <see cref="TextEdit.Text"/> property.
		/// </summary>
		/// <param name="o"></param>
		/// <param name="value"></param>
		public override void SetText(ref RaltaRix.Virtual.Interfaces.ObjectUri o, string value)
		{
			var textEdit = VerifyTextEdit(o, "SetText");

			if(!global::Translators.DotNet.Common.Utilities.SetProperty(textEdit, value, null, "Text"))
			{
				Torrovio.Interop.ScoutInterop.Trace( Torrovio.Interop.TraceSource.Framework, Torrovio.Interop.TraceLevel.Warning, "TextEditTranslator.SetText: Failed to set 'Text'" );
			}
		}

		#endregion

		#region Event handling

		/// <summary>
		/// Subscribes to relevant event(s) to pass along to client
		/// </summary>
		/// <param name="o">Native object that is being hit</param>
		public override void SubscribeToEvents(object o)
		{
			// The base subscriptions are made first, and TextChanged is added on top of them.
			base.SubscribeToEvents(o);

			if(o != null)
			{
				// The event is found by name on the runtime type, so no compile-time reference to
				// the DevExpress types is needed.
				var evt = o.GetType().GetEvent("TextChanged");
				if(evt == null)
				{
					Torrovio.Interop.ScoutInterop.Trace( Torrovio.Interop.TraceSource.Framework, Torrovio.Interop.TraceLevel.Warning, LOG_MESSAGE, "SubscribeToEvents", "'TextChanged', event will not fire" );
					return;
				}

				System.Action<object, System.EventArgs> handler = this.OnTextChanged;
				// The Action is rebound to the event's own handler type, because AddEventHandler
				// needs a delegate of exactly that type.
				System.Delegate convertedEvent = System.Delegate.CreateDelegate(evt.EventHandlerType, handler.Target, handler.Method);

				if(convertedEvent == null)
				{
					Torrovio.Interop.ScoutInterop.Trace( Torrovio.Interop.TraceSource.Framework, Torrovio.Interop.TraceLevel.Warning, LOG_MESSAGE, "SubscribeToEvents", "converted event handler, event will not fire" );
					return;
				}

				evt.AddEventHandler(o, convertedEvent); 					
			}
		}

		/// <summary>
		/// Unsubscribes to relevant event(s) and disconnects it from the client, if necessary
		/// </summary>
		/// <param name="o">Native object that is being hit</param>
		public override void UnSubscribeToEvents(object o)
		{
			// Mirrors SubscribeToEvents: the base events are removed first, then TextChanged.
			base.UnSubscribeToEvents(o);

			if(o != null)
			{
				var evt = o.GetType().GetEvent("TextChanged");

				if(evt == null)
				{
					// can't unsubscribe
					return;
				}

				System.Action<object, System.EventArgs> handler = this.OnTextChanged;
				// A fresh delegate with the same target and method compares equal to the one added
				// in SubscribeToEvents, so RemoveEventHandler detaches it.
				System.Delegate convertedEvent = System.Delegate.CreateDelegate(evt.EventHandlerType, handler.Target, handler.Method);

				if(convertedEvent == null)
				{
					return;
				}

				evt.RemoveEventHandler(o, convertedEvent);
			}
		}

		/// <summary>
		/// Called when the underlying <see cref="TextChanged"/> event occurs.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public override void OnTextChanged(object sender, System.EventArgs e)
		{
			// Exceptions are traced and swallowed so that they never propagate back into the
			// control that raised TextChanged.
			try
			{
				if(sender != null)
				{
					// The client gets the broker id of the sender, not the control itself, under
					// the event name "TextChanged".
					this.ThrowEvent(Broker.GetObjectId(sender), "TextChanged");
				}
			}
			catch(System.Exception ex)
			{
				Torrovio.Interop.ScoutInterop.TraceException( Torrovio.Interop.TraceSource.Framework, ex);
			}
		}

		#endregion

		/// <summary>
		/// Resolves the uri's Id through the broker and returns whatever object is registered,
		/// without checking its type. When nothing is found, it logs at Error level naming
		/// methodName and throws ArgumentNullException for "o", which stops every member that calls
		/// it before any reflection happens.
		/// </summary>
		private object VerifyTextEdit(RaltaRix.Virtual.Interfaces.ObjectUri o, string methodName)
		{
			object textEdit = Broker.GetObjectFromId(o.Id);
			if (textEdit == null)
			{
				Torrovio.Interop.ScoutInterop.Trace( Torrovio.Interop.TraceSource.Framework, Torrovio.Interop.TraceLevel.Error, LOG_MESSAGE, methodName, "TextEdit" );
				throw new System.ArgumentNullException("o");
			}

			return textEdit;
		}
	}
}
