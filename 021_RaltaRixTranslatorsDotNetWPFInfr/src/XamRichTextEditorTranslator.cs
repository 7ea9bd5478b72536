/*
 * Lets the automation layer read and change the text of an Infragistics XamRichTextEditor with no
 * compile-time reference to Infragistics, because every call on the control goes through
 * reflection on type and member names held as strings. Each text method first resolves the control
 * from its ObjectUri through the broker and fetches its Document property. It then reads
 * AggregateOffsetCount as the content length, builds a DocumentSpan over that length and invokes a
 * span-based document method chosen by its parameter types. GetText and SetText route to GetRtf
 * and SetRtf, and GetTextLength builds on GetText. Event subscription wires two document change
 * events to one handler that raises TextChanged through the broker.
 */
using System;
using System.Linq;
using System.Windows;
using System.Reflection;
using Torrovio.Interop;
using Torrovio.Remoting;
using Translators.DotNet.Common;

using RaltaRix.Adapters.DotNet.Interfaces;
using RaltaRix.Translators.DotNet.Virtual;
using RaltaRix.Translators.DotNet.WPF;
using RaltaRix.Virtual.Interfaces;
using System.Windows.Controls;
using System.Diagnostics;

namespace RaltaRix.Translators.DotNet.WPF.Infragistics
{
    using Utilities = global::Translators.DotNet.Common.Utilities;

    /// <summary>
    /// Exposes the editor as a rich text box to the adapter side, overriding the base element
    /// translator's text members with reflection-based document calls.
    /// </summary>
    public class XamRichTextEditorTranslator : WPFFrameworkElementTranslator, IWPFRichTextBox
    {
        #region Constant Variables
        /// <summary>
        /// Compared against GetType().ToString(), which yields the full type name, so only this
        /// exact type matches and a subclass of the editor is not supported.
        /// </summary>
        private readonly string mXamRichTextEditorTypeName = "Infragistics.Controls.Editors.XamRichTextEditor";
        /// <summary>
        /// Resolved at runtime by the private GetType(string) search over loaded assemblies, then
        /// used both as a constructor target and as an overload selector.
        /// </summary>
        private readonly string DOCUMENT_SPAN = "Infragistics.Documents.RichText.DocumentSpan";
        private readonly string PLAIN_TEXT_FORMAT_OPTIONS = "Infragistics.Documents.RichText.PlainTextFormatOptions";
        /// <summary>
        /// Format string for failed member lookups: {0} is the calling method name and {1} the
        /// member that could not be read or invoked.
        /// </summary>
        private readonly string LOG_MESSAGE = "XamRichTextEditorTranslator.{0}: Failed to get {1}";
        /// <summary>
        /// Format string for other failures: {0} is the calling method name and {1} a free-text
        /// message.
        /// </summary>
        private readonly string ERROR_LOG_MESSAGE = "XamRichTextEditorTranslator.{0}: {1}";
        #endregion

        /// <summary>
        /// After the constructor is called at runtime, nothing can be considered certain.
        /// No registry access is allowed, for example, because it might not be set yet.
        /// </summary>
        /// <param name="virtualBroker"></param>
        public XamRichTextEditorTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService)
            : base(virtualBroker, invokeManagementService)
        {
        }

        #region CVirtualControlTranslator Members

        /// <summary>
        /// DO NOT PERFORM REGISTRY ACCESS, OR ANY ACTIONS ON THE OSFT
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        public override bool Supports(object o)
        {
            // A null object is never supported, so the type-name check below can call GetType
            // safely.
            if(o == null)
                return false;

            // Exact string equality on the full type name; there is no assembly check and no
            // inheritance check.
            if (o.GetType().ToString() == this.mXamRichTextEditorTypeName)
            {
                ScoutInterop.Trace(Torrovio.Interop.TraceSource.Framework, Torrovio.Interop.TraceLevel.Verbose, "InfragisticsXamRichTextEditorTranslator Supports Type: {0}", mXamRichTextEditorTypeName);
                return true;
            }

            return false;
        }

        public override string VirtualInterfaceTypeName(object o)
        {
            // The adapter interface name is only returned for supported objects; anything else
            // gets an empty string.
            if (this.Supports(o))
                return "RaltaRix.Adapters.DotNet.Interfaces.IWPFRichTextBox, RaltaRix.Adapters.DotNet.Interfaces";

            return string.Empty;
        }

        public override string TargetTypeName(object o)
        {
            // The same support check gates the adapter implementation type name.
            if (this.Supports(o))
                return "RaltaRix.Adapters.DotNet.WPF.RichTextBox, RaltaRix.Adapters.DotNet";

            return string.Empty;
        }
        #endregion

        #region IVirtualRichTextBox Members

        /// <summary>
        /// Returns the objects rtf text as a string.
        /// To be used when Text is really Rtf (e.g. Spans, etc...)
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        public virtual string GetRtf(ref ObjectUri o)
        {
            // Verify existence of the control from the Object ID
            var richTextDocument = this.GetRichTextDocument(ref o);

            // Get the length of the text in the rich text editor
            object richTextDocumentLengthObj = this.GetRichTextDocumentLength(richTextDocument);
            // GetRichTextDocumentLength returns either the property value or a boxed 0 on failure,
            // so this unboxing relies on the property being an int.
            int richTextDocumentLength = (int)richTextDocumentLengthObj;
            // An empty document, or one whose length could not be read, returns an empty string
            // without resolving any span types.
            if (richTextDocumentLength <= 0)
                return string.Empty;

            // Get the text.
            Type documentSpanType = this.GetType(this.DOCUMENT_SPAN);
            // Null here means no loaded assembly defines the span type, so nothing is invoked and
            // an empty string is returned.
            if (documentSpanType != null)
            {
                Type plainTextFormatOptionsType = this.GetType(this.PLAIN_TEXT_FORMAT_OPTIONS);
                if (plainTextFormatOptionsType != null)
                {
                    // Invoke method
                    Type[] types = new Type[] { documentSpanType, plainTextFormatOptionsType };
                    // The span is constructed with 0 and the document length, so it starts at the
                    // first offset and covers the whole content.
                    object documentSpanObj = Activator.CreateInstance(documentSpanType, 0, richTextDocumentLength);
                    // Type.Missing stands in for the options argument so the reflected call uses
                    // that parameter's default.
                    object[] parameters = new object[] { documentSpanObj, Type.Missing };

                    object result;
                    // The types array picks the GetTextInSpan overload taking a span and a
                    // PlainTextFormatOptions; a failed invoke and a null result are handled alike,
                    // traced and turned into an empty string.
                    if (!Utilities.InvokeOverloadedMethod(richTextDocument, parameters, "GetTextInSpan", types, out result) || result == null)
                    {
                        ScoutInterop.Trace(Torrovio.Interop.TraceSource.Framework, Torrovio.Interop.TraceLevel.Info, LOG_MESSAGE, "GetRtf", "'GetTextInSpan'");
                        return string.Empty;
                    }

                    return (string)result;
                }
                else
                {
                    ScoutInterop.Trace(Torrovio.Interop.TraceSource.Framework, Torrovio.Interop.TraceLevel.Info, ERROR_LOG_MESSAGE, "GetRtf", "'Unable to get the class type of Infragistics.Documents.RichText.PlainTextFormatOptions'");
                    return string.Empty;
                }
            }
            else
            {
                ScoutInterop.Trace(Torrovio.Interop.TraceSource.Framework, Torrovio.Interop.TraceLevel.Info, ERROR_LOG_MESSAGE, "GetRtf", "'Unable to get the class type of Infragistics.Documents.RichText.DocumentSpan'");
                return string.Empty;
            }
        }

        /// <summary>
        /// Sets the objects rtf text as a string.
        /// To be used when Text is really Rtf (e.g. Spans, etc...)
        /// </summary>
        /// <param name="o"></param>
        /// <param name="value"></param>
        public virtual void SetRtf(ref ObjectUri o, string value)
        {
            // Verify existence of the control from the Object ID
            var richTextDocument = this.GetRichTextDocument(ref o);

            // Get the length of the text in the rich text editor
            object richTextDocumentLengthObj = this.GetRichTextDocumentLength(richTextDocument);
            // Unlike GetRtf there is no early return on zero length: for an empty document the
            // span is built as 0 and 0 and the value is still passed to SetTextInSpan.
            int richTextDocumentLength = (int)richTextDocumentLengthObj;

            // Set the text.
            Type documentSpanType = this.GetType(this.DOCUMENT_SPAN);
            if (documentSpanType != null)
            {
                Type plainTextFormatOptionsType = this.GetType(this.PLAIN_TEXT_FORMAT_OPTIONS);
                if (plainTextFormatOptionsType != null)
                {
                    // The middle parameter type of the SetTextInSpan overload, needed so the
                    // three-entry types array matches its signature.
                    Type stringType = Type.GetType("System.String");
                    // Invoke method
                    Type[] types = new Type[] { documentSpanType, stringType, plainTextFormatOptionsType };
                    object documentSpanObj = Activator.CreateInstance(documentSpanType, 0, richTextDocumentLength);
                    // Arguments line up with the types array: span, new text, and Type.Missing for
                    // the optional options.
                    object[] parameters = new object[] { documentSpanObj, value, Type.Missing };

                    object result;
                    // Only the success flag matters; the returned value is discarded, and a
                    // failure is traced without throwing.
                    if (!Utilities.InvokeOverloadedMethod(richTextDocument, parameters, "SetTextInSpan", types, out result))
                    {
                        ScoutInterop.Trace(Torrovio.Interop.TraceSource.Framework, Torrovio.Interop.TraceLevel.Info, LOG_MESSAGE, "SetRtf", "'SetTextInSpan'");
                        return;
                    }
                }
                else
                {
                    ScoutInterop.Trace(Torrovio.Interop.TraceSource.Framework, Torrovio.Interop.TraceLevel.Info, this.ERROR_LOG_MESSAGE, "SetRtf", "'Unable to get the class type of Infragistics.Documents.RichText.PlainTextFormatOptions'");
                }
            }
            else
            {
                ScoutInterop.Trace(Torrovio.Interop.TraceSource.Framework, Torrovio.Interop.TraceLevel.Info, this.ERROR_LOG_MESSAGE, "SetRtf", "'Unable to get the class type of Infragistics.Documents.RichText.DocumentSpan'");
            }
        }
        #endregion

        /// <summary>
        /// Returns the text as a string.
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        public override string GetText(ref ObjectUri o)
        {
            // Text and rich text share one path, so GetText returns exactly what GetRtf produces,
            // including an empty string on any failure.
            return this.GetRtf(ref o);
        }

        /// <summary>
        /// Gets the length of the text in the control.
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        public virtual int GetTextLength(ref ObjectUri o)
        {
            string content = this.GetText(ref o);
            // The length of the string from GetText, so an empty document or a failed read gives
            // 0.
            return content.Length;
        }

        /// <summary>
        /// Gets the max number of characters allowed.
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        public virtual int GetMaxLength(ref ObjectUri o)
        {
            // Always throws; the editor exposes no maximum length through this translator, so
            // callers must handle NotSupportedException.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Appends text to the control.
        /// </summary>
        /// <param name="o"></param>
        /// <param name="text"></param>
        public virtual void AppendText(ref ObjectUri o, string text)
        {
            // Verify existence of the control from the Object ID
            var richTextDocument = this.GetRichTextDocument(ref o);

            object result;
            // Passed only to fill a positional parameter of the reflected AppendText call.
            string displayText = string.Empty; // for the method parameters to pass into the method
            // Six positional arguments for the document's AppendText, with Type.Missing letting
            // two optional parameters take their defaults.
            object[] parameters = new object[] { text, displayText, false, Type.Missing, Type.Missing, true };
            // The method is found by name among public instance and static members, and a failed
            // call is traced rather than thrown.
            if (!Utilities.InvokeMethod(richTextDocument, parameters, "AppendText", out result, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public))
            {
                ScoutInterop.Trace(Torrovio.Interop.TraceSource.Framework, Torrovio.Interop.TraceLevel.Info, LOG_MESSAGE, "AppendText", "'AppendText'");
                return;
            }
        }

        /// <summary>
        /// Clears the text from the control.
        /// </summary>
        /// <param name="o"></param>
        public virtual void Clear(ref ObjectUri o)
        {
            // Verify existence of the control from the Object ID
            var richTextDocument = this.GetRichTextDocument(ref o);

            // Get the length of the text in the rich text editor
            object richTextDocumentLengthObj = this.GetRichTextDocumentLength(richTextDocument);
            int richTextDocumentLength = (int)richTextDocumentLengthObj;
            // Nothing to delete, so the span type is never resolved for an empty document.
            if (richTextDocumentLength <= 0)
                return;

            // delete the text
            Type documentSpanType = this.GetType(this.DOCUMENT_SPAN);
            if (documentSpanType != null)
            {
                // Invoke method
                Type[] types = new Type[] { documentSpanType };
                // Same whole-content span as in GetRtf, from offset 0 over the full length.
                object documentSpanObj = Activator.CreateInstance(documentSpanType, 0, richTextDocumentLength);
                object[] parameters = new object[] { documentSpanObj };

                object result;
                // The single-entry types array selects the Delete overload that takes only a span.
                if (!Utilities.InvokeOverloadedMethod(richTextDocument, parameters, "Delete", types, out result))
                {
                    ScoutInterop.Trace(Torrovio.Interop.TraceSource.Framework, Torrovio.Interop.TraceLevel.Info, LOG_MESSAGE, "Clear", "'Delete'");
                    return;
                }
            }
            else
            {
                ScoutInterop.Trace(Torrovio.Interop.TraceSource.Framework, Torrovio.Interop.TraceLevel.Info, ERROR_LOG_MESSAGE, "Clear", "'Unable to get the class type of Infragistics.Documents.RichText.DocumentSpan'");
            }
        }

        /// <summary>
        /// Returns whether or not the text box is read-only.
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        public virtual bool GetReadOnly(ref ObjectUri o)
        {
            // Verify existence of the control from the Object ID
            var richTextDocument = this.GetRichTextDocument(ref o);

            object isReadOnlyObj;
            // A missing or null IsReadOnly property is reported as not read-only instead of
            // throwing.
            if (!Utilities.GetProperty(richTextDocument, null, "IsReadOnly", out isReadOnlyObj, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public, null, null) || isReadOnlyObj == null)
            {
                ScoutInterop.Trace(Torrovio.Interop.TraceSource.Framework, Torrovio.Interop.TraceLevel.Info, LOG_MESSAGE, "GetReadOnly", "'IsReadOnly'");
                return false;
            }

            return (bool)isReadOnlyObj;
        }

        /// <summary>
        /// Sets the max number of characters allowed.
        /// </summary>
        /// <param name="o"></param>
        /// <param name="length"></param>
        public virtual void SetMaxLength(ref ObjectUri o, int length)
        {
            // Always throws, matching GetMaxLength.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Sets whether or not the text box is read-only.
        /// </summary>
        /// <param name="o"></param>
        /// <param name="isReadOnly"></param>
        public virtual void SetReadOnly(ref ObjectUri o, bool isReadOnly)
        {
            // Verify existence of the control from the Object ID
            var richTextDocument = this.GetRichTextDocument(ref o);

            // IsReadOnly is set on the document, not on the editor control; a failure is traced
            // and the call returns normally.
            if (!Utilities.SetProperty(richTextDocument, isReadOnly, null, "IsReadOnly")) 
            {
                ScoutInterop.Trace(Torrovio.Interop.TraceSource.Framework, Torrovio.Interop.TraceLevel.Info, LOG_MESSAGE, "SetReadOnly", "'IsReadOnly'");
                return;
            }
        }

        /// <summary>
        /// Sets the text of the object referenced by the given <see cref="ObjectUri" />.
        /// </summary> 
        /// <param name="o">The <see cref="ObjectUri" /> pointing to the object.</param>
        /// <param name="value">The text to set the object to.</param>
        public override void SetText(ref ObjectUri o, string value)
        {
            // Writes go through the same span replacement as SetRtf.
            this.SetRtf(ref o, value);
        }

        /// <summary>
        /// Subscribes to the text changed event.
        /// </summary>
        /// <param name="o"></param>
        public override void SubscribeToEvents(object o)
        {
            // The base subscriptions run first, so they are in place even when the type check
            // below rejects the object.
            base.SubscribeToEvents(o);

            // An object of any other type is traced as an error and skipped rather than throwing.
            if (o == null || !o.GetType().ToString().Equals(this.mXamRichTextEditorTypeName))
            {
                ScoutInterop.Trace(Torrovio.Interop.TraceSource.Framework, Torrovio.Interop.TraceLevel.Error, ERROR_LOG_MESSAGE, "SubscribeToEvents", "Cannot add events for " + (o == null ? "<null>" : o.ToString()));
                return;
            }

            // Both document events share OnTextChanged; AddRichTextEditorEvent converts the Action
            // to each event's own handler type.
            this.AddRichTextEditorEvent(o, "DocumentContentChanged", new Action<object, EventArgs>(this.OnTextChanged));
            this.AddRichTextEditorEvent(o, "DocumentChanged", new Action<object, EventArgs>(this.OnTextChanged));
        }
        /// <summary>
        /// Unsubscribes to the text changed event.
        /// </summary>
        /// <param name="o"></param>
        public override void UnSubscribeToEvents(object o)
        {
            // Mirrors SubscribeToEvents: the base unsubscribes first, then the same type check
            // guards the reflected removals.
            base.UnSubscribeToEvents(o);

            if (o == null || !o.GetType().ToString().Equals(this.mXamRichTextEditorTypeName))
            {
                ScoutInterop.Trace(Torrovio.Interop.TraceSource.Framework, Torrovio.Interop.TraceLevel.Error, this.ERROR_LOG_MESSAGE, "UnSubscribeToEvents", "Cannot remove events for " + (o == null ? "<null>" : o.ToString()));
                return;
            }

            // Fresh Action wrappers still remove the earlier handlers, because the delegates built
            // from them have the same target and method and so compare equal.
            this.RemoveRichTextEditorEvent(o, "DocumentContentChanged", new Action<object, EventArgs>(this.OnTextChanged));
            this.RemoveRichTextEditorEvent(o, "DocumentChanged", new Action<object, EventArgs>(this.OnTextChanged));
        }

        /// <summary>
        /// Gets the control for the given object id; throws if it cannot be found.
        /// </summary>
        /// <param name="o"></param>
        /// <param name="methodName"></param>
        /// <returns></returns>
        private object VerifyInfragisticsXamRichTextEditor(ObjectUri o, string methodName)
        {
            // The broker maps the id to the live control; null means the id no longer resolves to
            // an object.
            object obj = this.Broker.GetObjectFromId(o.Id);
            if (obj == null)
            {
                ScoutInterop.Trace(Torrovio.Interop.TraceSource.Framework, Torrovio.Interop.TraceLevel.Error, LOG_MESSAGE, methodName, "XamRichTextEditor");
                // Throws instead of returning null, so every caller can use the result directly.
                throw new ArgumentNullException("o");
            }
            return obj;
        }

        /// <summary>
        /// Gets the object type given an assembly name.
        /// </summary>
        /// <param name="strFullyQualifiedName">Assembly name of object type.</param>
        /// <returns></returns>
        private Type GetType(String strFullyQualifiedName)
        {
            // Try Type.GetType() first. This will work if the type is defined in mscorlib.dll or calling assembly.
            Type type = Type.GetType(strFullyQualifiedName);
            // Type.GetType with an unqualified name only searches the calling assembly and
            // mscorlib, so a third-party type is normally found by the loop below.
            if (null != type)
                return type;
            // If we still haven't found the type, try all of the assemblies in the app domain. This is the long process.
            foreach (Assembly assembly in System.AppDomain.CurrentDomain.GetAssemblies())
            {
                // Try to get the Type from the current assembl
                type = assembly.GetType(strFullyQualifiedName);
                // The first assembly that defines the name wins, in the order GetAssemblies
                // returns them.
                if (null != type)
                    break;            // found the type
            }
            // Null when no loaded assembly defines the type; callers check for this and trace.
            return type;
        }

        /// <summary>
        /// Subscribes to a RichTextEditor event.
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="eventName"></param>
        /// <param name="eventHandler"></param>
        private void AddRichTextEditorEvent(object obj, string eventName, Action<object, EventArgs> eventHandler)
        {
            // The event is looked up by name on the control's runtime type.
            EventInfo myEvent = obj.GetType().GetEvent(eventName);
            Action<object, EventArgs> handler = eventHandler;
            // The event's delegate type differs from Action, so a new delegate of that type is
            // bound to the same target and method.
            Delegate del = Delegate.CreateDelegate(myEvent.EventHandlerType, handler.Target, handler.Method);
            if (del == null)
                ScoutInterop.Trace(Torrovio.Interop.TraceSource.Framework, Torrovio.Interop.TraceLevel.Info, LOG_MESSAGE, "SubscribeToEvents", "converted event handler, event will not fire");
            else
                myEvent.AddEventHandler(obj, del);
        }
        /// <summary>
        /// Unsubscribes to a RichTextEditor event.
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="eventName"></param>
        /// <param name="eventHandler"></param>
        private void RemoveRichTextEditorEvent(object obj, string eventName, Action<object, EventArgs> eventHandler)
        {
            EventInfo myEvent = obj.GetType().GetEvent(eventName);
            Action<object, EventArgs> handler = eventHandler;
            Delegate del = Delegate.CreateDelegate(myEvent.EventHandlerType, handler.Target, handler.Method);
            // The rebuilt delegate equals the one added, which lets RemoveEventHandler find and
            // detach it.
            myEvent.RemoveEventHandler(obj, del);
        }

        /// <summary>
        /// The event called when text change occurs.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnTextChanged(object sender, EventArgs args)
        {
            try
            {
                // verify that the sender is the rich text editor
                if (sender != null && sender.GetType().ToString().Equals(this.mXamRichTextEditorTypeName))
                {
                    // The broker maps the sender back to its id and the change is raised to the
                    // automation side as TextChanged.
                    this.ThrowEvent(this.Broker.GetObjectId(sender), "TextChanged");
                }
            }
            catch (Exception ex)
            {
                // Exceptions are traced and swallowed so they never propagate into the control's
                // own event raising.
                ScoutInterop.TraceException(Torrovio.Interop.TraceSource.Framework, ex);
            }
        }

        /// <summary>
        /// Gets the document from the Infragistics RichTextEditor.Document property.
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        private object GetRichTextDocument(ref ObjectUri o)
        {
            // Verify existence of the control from the Object ID
            var rtfControl = this.VerifyInfragisticsXamRichTextEditor(o, "GetRichTextDocument");

            // get the Document
            object docSpanObj;
            // A missing or null Document is treated as fatal and throws, so callers never receive
            // a null document.
            if (!Utilities.GetProperty(rtfControl, null, "Document", out docSpanObj, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public, null, null) || docSpanObj == null)
            {
                ScoutInterop.Trace(Torrovio.Interop.TraceSource.Framework, Torrovio.Interop.TraceLevel.Error, LOG_MESSAGE, "GetRichTextDocument", "'Document'");
                throw new ArgumentNullException("Document");
            }
            return docSpanObj;
        }

        private object GetRichTextDocumentLength(object richTextDocument)
        {
            // get the AggregateOffsetCount
            object aggregateOffsetCountObj;
            // AggregateOffsetCount is taken as the content length that sizes every DocumentSpan.
            if (!Utilities.GetProperty(richTextDocument, null, "AggregateOffsetCount", out aggregateOffsetCountObj, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public, null, null) || aggregateOffsetCountObj == null)
            {
                ScoutInterop.Trace(Torrovio.Interop.TraceSource.Framework, Torrovio.Interop.TraceLevel.Info, LOG_MESSAGE, "GetRichTextDocumentLength", "'AggregateOffsetCount'");
                // A boxed 0 on failure makes callers treat the document as empty instead of
                // throwing.
                return 0;
            }
            return aggregateOffsetCountObj;
        }
    }
}
