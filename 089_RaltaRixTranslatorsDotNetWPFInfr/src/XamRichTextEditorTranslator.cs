/*
 * Exposes an Infragistics XamRichTextEditor, found by a broker object id, through the rich text
 * box interface, reaching every editor member by reflection with type and member names given as
 * strings. Each text operation first resolves the live editor from the broker, reads its Document
 * property, and reads AggregateOffsetCount as the document length. Span-based calls build a
 * DocumentSpan from offset 0 over that length and invoke the document's overloaded methods by name
 * with an explicit parameter type list. Failures inside a call are traced and answered with empty
 * or default values, while a missing editor or document throws. Event subscription routes two
 * document events into one handler that raises TextChanged for the editor's broker id.
 */
#region -- using statements --

using System;
using System.Reflection;
using Translators.DotNet.Common;

using RaltaRix.Adapters.DotNet.Interfaces;
using RaltaRix.Virtual.Interfaces;
using RaltaRix.Translators.DotNet.Virtual;

using Torrovio.Remoting;
using Torrovio.Interop;

#endregion

namespace RaltaRix.Translators.DotNet.WPF.Infragistics
{
    using Utilities = global::Translators.DotNet.Common.Utilities;

    /// <summary>
    /// Type identity is decided by comparing the runtime type's full name to a string, so a
    /// subclass of the editor is not supported even if it has the same members.
    /// </summary>
    public class XamRichTextEditorTranslator : WPFFrameworkElementTranslator, IWPFRichTextBox
    {
        #region --Infragistics Constants--

        /// <summary>
        /// Compared with Type.ToString(), which for a non-generic type is its namespace-qualified
        /// name.
        /// </summary>
        private readonly string mXamRichTextEditorTypeName = "Infragistics.Controls.Editors.XamRichTextEditor";
        /// <summary>
        /// These type names are resolved at run time by the private GetType overload; a null result
        /// stops the span-based calls with a trace.
        /// </summary>
        private readonly string DOCUMENT_SPAN = "Infragistics.Documents.RichText.DocumentSpan";
        private readonly string PLAIN_TEXT_FORMAT_OPTIONS = "Infragistics.Documents.RichText.PlainTextFormatOptions";
        /// <summary>
        /// {0} receives the calling method name and {1} the member that could not be obtained;
        /// ERROR_LOG_MESSAGE takes a free-text message as {1} instead.
        /// </summary>
        private readonly string LOG_MESSAGE = "XamRichTextEditorTranslator.{0}: Failed to get {1}";
        private readonly string ERROR_LOG_MESSAGE = "XamRichTextEditorTranslator.{0}: {1}";

        #endregion

        #region Constructor

        public XamRichTextEditorTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService) : base(virtualBroker, invokeManagementService) { }

        #endregion

        #region IVirtual Interfaces

        #region - IVirtualControlTranslator -

        public override bool Supports(object o)
        {
            if (o == null)
                return false;

            if (o.GetType().ToString() == mXamRichTextEditorTypeName)
            {
                ScoutInterop.Trace(TraceSource.Broker, TraceLevel.Verbose, "InfragisticsXamRichTextEditorTranslator Supports Type: {0}", mXamRichTextEditorTypeName);
                return true;
            }

            return false;
        }

        public override string VirtualInterfaceTypeName(object o)
        {
            if (Supports(o))
                return "RaltaRix.Adapters.DotNet.Interfaces.IWPFRichTextBox, RaltaRix.Adapters.DotNet.Interfaces";

            return string.Empty;
        }

        public override string TargetTypeName(Object o)
        {
            if (Supports(o))
                return "RaltaRix.Adapters.DotNet.WPF.RichTextBox, RaltaRix.Adapters.DotNet";

            return string.Empty;
        }

        /// <summary>
        /// Returns the whole document as the string GetTextInSpan produces for a span over every
        /// offset, or an empty string when the document is empty, a type cannot be resolved, or the
        /// call fails or returns null.
        /// </summary>
        public virtual string GetRtf(ref ObjectUri o)
        {
            var richTextDocument = GetRichTextDocument(ref o);
            // A length that cannot be read comes back as 0, which makes this method return an
            // empty string without a further trace.
            var richTextDocumentLength = GetRichTextDocumentLength(richTextDocument);

            if ((int)richTextDocumentLength > 0)
            {
                var documentSpanType = GetType(DOCUMENT_SPAN);

                if (documentSpanType != null)
                {
                    var plainTextFormatOptionsType = GetType(PLAIN_TEXT_FORMAT_OPTIONS);

                    if (plainTextFormatOptionsType != null)
                    {
                        // The type list selects the GetTextInSpan overload taking a span and
                        // format options; Type.Missing is passed for the options argument rather
                        // than a built options object.
                        Type[] types = { documentSpanType, plainTextFormatOptionsType };
                        // With AggregateOffsetCount 42 the span constructor receives (0, 42);
                        // SetRtf and Clear build the same span, so all three act on the same full
                        // range.
                        var documentSpan = Activator.CreateInstance(documentSpanType, 0, richTextDocumentLength); // 0 means all text is selected
                        var args = new[] { documentSpan, Type.Missing };

                        // Assuming the document contains rtf, get the rtf for all of the text
                        if (!Utilities.InvokeOverloadedMethod(richTextDocument, args, "GetTextInSpan", types, out var response) || response == null)
                        {
                            ScoutInterop.Trace(TraceSource.Broker, TraceLevel.Error, LOG_MESSAGE, "GetRtf", "'GetTextInSpan'");
                            return string.Empty;
                        }

                        // The cast assumes GetTextInSpan returns a string; any other type throws
                        // InvalidCastException out of this method.
                        return (string)response;
                    }

                    ScoutInterop.Trace(TraceSource.Broker, TraceLevel.Error, ERROR_LOG_MESSAGE, "GetRtf", "'Unable to get the class type of Infragistics.Documents.RichText.PlainTextFormatOptions'");
                    return string.Empty;
                }

                ScoutInterop.Trace(TraceSource.Broker, TraceLevel.Error, ERROR_LOG_MESSAGE, "GetRtf", "'Unable to get the class type of Infragistics.Documents.RichText.DocumentSpan'");
            }

            return string.Empty;
        }

        /// <summary>
        /// Replaces the whole document with value through SetTextInSpan. Unlike GetRtf and Clear it
        /// does not check the length first, so an empty document still gets a (0, 0) span and
        /// receives the text; failures are only traced and never reported to the caller.
        /// </summary>
        public virtual void SetRtf(ref ObjectUri o, string value)
        {
            var richTextDocument = GetRichTextDocument(ref o);
            var richTextDocumentLength = GetRichTextDocumentLength(richTextDocument);
            var documentSpanType = GetType(DOCUMENT_SPAN);

            if (documentSpanType != null)
            {
                var plainTextFormatOptionsType = GetType(PLAIN_TEXT_FORMAT_OPTIONS);

                if (plainTextFormatOptionsType != null)
                {
                    // The string type sits between span and options in the type list, matching the
                    // argument order span, value, Type.Missing.
                    var stringType = Type.GetType("System.String");
                    Type[] types = { documentSpanType, stringType, plainTextFormatOptionsType };
                    var documentSpan = Activator.CreateInstance(documentSpanType, 0, (int)richTextDocumentLength); // 0 means all text is selected
                    var args = new[] { documentSpan, value, Type.Missing };

                    // Assuming the document contains rtf, set the value for all of the text
                    if (!Utilities.InvokeOverloadedMethod(richTextDocument, args, "SetTextInSpan", types, out var response))
                    {
                        ScoutInterop.Trace(TraceSource.Broker, TraceLevel.Error, LOG_MESSAGE, "SetRtf", "'SetTextInSpan'");
                    }
                }
                else
                {
                    ScoutInterop.Trace(TraceSource.Broker, TraceLevel.Error, ERROR_LOG_MESSAGE, "SetRtf", "'Unable to get the class type of Infragistics.Documents.RichText.PlainTextFormatOptions'");
                }
            }
            else
            {
                ScoutInterop.Trace(TraceSource.Broker, TraceLevel.Error, ERROR_LOG_MESSAGE, "SetRtf", "'Unable to get the class type of Infragistics.Documents.RichText.DocumentSpan'");
            }
        }

        /// <summary>
        /// GetText and SetText delegate to GetRtf and SetRtf, so callers of the plain text
        /// interface receive and send whatever GetTextInSpan and SetTextInSpan handle.
        /// </summary>
        public override string GetText(ref ObjectUri o)
        {
            return GetRtf(ref o);
        }

        /// <summary>
        /// Counts characters of the string returned by GetText, not AggregateOffsetCount, so the
        /// two can differ; an empty or unreadable document gives 0.
        /// </summary>
        public virtual int GetTextLength(ref ObjectUri o)
        {
            var text = GetText(ref o);
            return text.Length;
        }

        /// <summary>
        /// Throws NotSupportedException unconditionally, like SetMaxLength, so callers of the
        /// interface must expect it.
        /// </summary>
        public virtual int GetMaxLength(ref ObjectUri o)
        {
            // Not supported for this control type
            throw new NotSupportedException();
        }

        /// <summary>
        /// Calls the document's AppendText by name with six positional arguments: the text, an
        /// empty string, false, two Type.Missing values and true. InvokeMethod gets no type list,
        /// so the call relies on AppendText resolving from these arguments alone; a failure is
        /// traced and the text is not appended.
        /// </summary>
        public virtual void AppendText(ref ObjectUri o, string text)
        {
            var richTextDocument = GetRichTextDocument(ref o);
            var plainText = string.Empty;
            var args = new object[] { text, plainText, false, Type.Missing, Type.Missing, true };

            if (!Utilities.InvokeMethod(richTextDocument, args, "AppendText", out _))
            {
                ScoutInterop.Trace(TraceSource.Broker, TraceLevel.Error, LOG_MESSAGE, "AppendText", "'AppendText'");
            }
        }

        /// <summary>
        /// Deletes the span from 0 over the current length; an empty or unreadable document is left
        /// untouched with no trace, while a missing DocumentSpan type is traced.
        /// </summary>
        public virtual void Clear(ref ObjectUri o)
        {
            var richTextDocument = GetRichTextDocument(ref o);
            var richTextDocumentLength = GetRichTextDocumentLength(richTextDocument);

            // Only attempt to clear the Text if it's not already empty
            if ((int)richTextDocumentLength > 0)
            {
                var documentSpanType = GetType(DOCUMENT_SPAN);

                if (documentSpanType != null)
                {
                    // A single span argument picks the Delete overload taking only a DocumentSpan.
                    Type[] types = { documentSpanType };
                    var documentSpan = Activator.CreateInstance(documentSpanType, 0, richTextDocumentLength); // 0 means all text is selected
                    var args = new[] { documentSpan };

                    if (!Utilities.InvokeOverloadedMethod(richTextDocument, args, "Delete", types, out _))
                    {
                        ScoutInterop.Trace(TraceSource.Broker, TraceLevel.Error, LOG_MESSAGE, "Clear", "'Delete'");
                    }
                }
                else
                {
                    ScoutInterop.Trace(TraceSource.Broker, TraceLevel.Error, ERROR_LOG_MESSAGE, "Clear", "'Unable to get the class type of Infragistics.Documents.RichText.DocumentSpan'");
                }
            }
        }

        /// <summary>
        /// Reads IsReadOnly from the document, not the editor; if it cannot be read or is null the
        /// method reports false, so an unknown state looks editable.
        /// </summary>
        public virtual bool GetReadOnly(ref ObjectUri o)
        {
            var richTextDocument = GetRichTextDocument(ref o);

            if (!Utilities.GetProperty(richTextDocument, null, "IsReadOnly", out var response) || response == null)
            {
                ScoutInterop.Trace(TraceSource.Broker, TraceLevel.Error, LOG_MESSAGE, "GetReadOnly", "'IsReadOnly'");
                return false;
            }

            return (bool)response;
        }

        public virtual void SetMaxLength(ref ObjectUri o, int length)
        {
            // Not supported for this control type
            throw new NotSupportedException();
        }

        /// <summary>
        /// Writes IsReadOnly on the document; a failed set is only traced.
        /// </summary>
        public virtual void SetReadOnly(ref ObjectUri o, bool isReadOnly)
        {
            var richTextDocument = GetRichTextDocument(ref o);

            if (!Utilities.SetProperty(richTextDocument, isReadOnly, null, "IsReadOnly"))
            {
                ScoutInterop.Trace(TraceSource.Broker, TraceLevel.Error, LOG_MESSAGE, "SetReadOnly", "'IsReadOnly'");
            }
        }

        public override void SetText(ref ObjectUri o, string value)
        {
            SetRtf(ref o, value);
        }

        #endregion

        #region - IVirtualEventing -

        /// <summary>
        /// The base subscription always runs first, even for an object that is not the editor; only
        /// then are the two document events attached.
        /// </summary>
        public override void SubscribeToEvents(Object o)
        {
            base.SubscribeToEvents(o);

            if (o == null || !o.GetType().ToString().Equals(mXamRichTextEditorTypeName))
            {
                ScoutInterop.Trace(TraceSource.Broker, TraceLevel.Info, ERROR_LOG_MESSAGE, "SubscribeToEvents", "Cannot add events for " + (o == null ? "<null>" : o.ToString()));
                return;
            }

            // Both events feed the same handler, so either one raises TextChanged for the editor.
            AddRichTextEditorEvent(o, "DocumentContentChanged", OnTextChanged);
            AddRichTextEditorEvent(o, "DocumentChanged", OnTextChanged);
        }

        /// <summary>
        /// Mirrors SubscribeToEvents: base first, then the same two events detached with the same
        /// handler so the removal matches what was added.
        /// </summary>
        public override void UnSubscribeToEvents(Object o)
        {
            base.UnSubscribeToEvents(o);

            if (o == null || !o.GetType().ToString().Equals(mXamRichTextEditorTypeName))
            {
                ScoutInterop.Trace(TraceSource.Broker, TraceLevel.Info, ERROR_LOG_MESSAGE, "UnSubscribeToEvents", "Cannot remove events for " + (o == null ? "<null>" : o.ToString()));
                return;
            }

            RemoveRichTextEditorEvent(o, "DocumentContentChanged", OnTextChanged);
            RemoveRichTextEditorEvent(o, "DocumentChanged", OnTextChanged);
        }

        #endregion

        #endregion

        #region Private Methods

        /// <summary>
        /// Maps the ObjectUri's Id to the live object through the broker. It checks only that the
        /// object exists, not its type; a null result is traced and thrown as
        /// ArgumentNullException, which ends the calling public method.
        /// </summary>
        private object VerifyInfragisticsXamRichTextEditor(ObjectUri o, string methodName)
        {         
            var obj = Broker.GetObjectFromId(o.Id);

            if (obj == null)
            {
                ScoutInterop.Trace(TraceSource.Broker, TraceLevel.Info, LOG_MESSAGE, methodName, "XamRichTextEditor");
                throw new ArgumentNullException("o");
            }

            return obj;
        }

        /// <summary>
        /// This is to help find the RichText Document type in its different Infragistics dll(s)
        /// </summary>
        /// <param name="strFullyQualifiedName">Fully qualified name of the Type to find.</param>
        Type GetType(string strFullyQualifiedName)
        {
            // check if the Type can be found first
            Type type = Type.GetType(strFullyQualifiedName);

            // Type.GetType with a name lacking an assembly qualifier searches only the calling
            // assembly and mscorlib, so a null here is expected for types defined in other loaded
            // assemblies.
            if (type != null)
                return type;

            // Type.GetType() was not sucessful, try checking all of the assemblies in the AppDomain
            foreach(var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                // The first loaded assembly defining the name wins; if none does, the caller
                // receives null and traces an error.
                type = assembly.GetType(strFullyQualifiedName);

                if (type != null)
                    return type;
            }

            return null;
        }

        /// <summary>
        /// Rebuilds the Action as the event's own delegate type from the same target and method,
        /// because an Action cannot be added to an event of another delegate type; this needs the
        /// handler's (object, EventArgs) signature to be compatible with that type.
        /// </summary>
        private void AddRichTextEditorEvent(object obj, string eventName, Action<object, EventArgs> eventHandler)
        {
            var ei = obj.GetType().GetEvent(eventName);
            var converted = Delegate.CreateDelegate(ei.EventHandlerType, eventHandler.Target, eventHandler.Method);

            if (converted != null)
                ei.AddEventHandler(obj, converted);
            else
                ScoutInterop.Trace(TraceSource.Broker, TraceLevel.Error, LOG_MESSAGE, "SubscribeToEvents", "converted event handler, event will not fire");
        }

        private void RemoveRichTextEditorEvent(object obj, string eventName, Action<object, EventArgs> eventHandler)
        {
            var ei = obj.GetType().GetEvent(eventName);
            // A new delegate is built rather than reusing the one added; delegates with the same
            // type, target and method compare equal, so RemoveEventHandler still detaches the
            // earlier one.
            var converted = Delegate.CreateDelegate(ei.EventHandlerType, eventHandler.Target, eventHandler.Method);
            ei.RemoveEventHandler(obj, converted);
        }

        /// <summary>
        /// Raises TextChanged for the sender's broker id only when the sender is the editor type;
        /// any exception is traced and swallowed so it does not propagate into the editor's event
        /// raising.
        /// </summary>
        private void OnTextChanged(object sender, EventArgs args)
        {
            try
            {
                if (sender != null && sender.GetType().ToString().Equals(mXamRichTextEditorTypeName))
                    ThrowEvent(Broker.GetObjectId(sender), "TextChanged");
            }
            catch (Exception exc)
            {
                ScoutInterop.TraceException(TraceSource.Broker, exc);
            }
        }

        /// <summary>
        /// Every public text method passes through here, so a missing editor or a missing or null
        /// Document throws ArgumentNullException instead of yielding a default value.
        /// </summary>
        private object GetRichTextDocument(ref ObjectUri o)
        {
            var obj = VerifyInfragisticsXamRichTextEditor(o, "GetRichTextDocument");

            if (!Utilities.GetProperty(obj, null, "Document", out var response) || response == null)
            {
                ScoutInterop.Trace(TraceSource.Broker, TraceLevel.Info, LOG_MESSAGE, "GetRichTextDocument", "'Document'");
                throw new ArgumentNullException("Document");
            }

            return response;
        }

        /// <summary>
        /// Returns AggregateOffsetCount as an object, which callers cast; on failure it returns a
        /// boxed int 0, which the length checks treat as an empty document.
        /// </summary>
        private object GetRichTextDocumentLength(object richTextDocument)
        {
            if (!Utilities.GetProperty(richTextDocument, null, "AggregateOffsetCount", out var response) || response == null)
            {
                ScoutInterop.Trace(TraceSource.Broker, TraceLevel.Error, LOG_MESSAGE, "GetRichTextDocumentLength", "'AggregateOffsetCount'");
                return 0;
            }

            return response;
        }

        #endregion
    }
}
