/*
 * Turns IE Translator notifications into .NET events. Each public notification method writes
 * verbose Enter and Exit traces around a matching private Raise method, which wraps the arguments
 * in an event-args object and invokes the subscribed handlers. Any exception from a handler is
 * caught and handed to the owning process through RaiseException, so the caller of the
 * notification method never sees it. The process and server name are captured once from the
 * InternetExplorerServer at construction; Dispose clears the process reference that every trace
 * and error path uses, so notifications must arrive before it.
 */
using System;
using RaltaRix.Adapters.Windows;
using RaltaRix.Diagnostics;

namespace RaltaRix.Adapters.Web
{
	/// <summary>
	/// The InternetExplorerTranslatorEvents provides a bridge from the IE Translator
	/// for raising events for listeners.  It also catches exceptions and passes
	/// them to the process to expose to listeners.
	/// </summary>
	public class InternetExplorerTranslatorEvents : IDisposable
	{
		/// <summary>
		/// Enumeration of all IE Translator Events
		/// </summary>
		public enum TranslatorEvents
		{
			/// <summary>
			/// The queue class in this assembly tags each queued IPC message with one of these
			/// values; no values are assigned, so they number from zero in declaration order and
			/// reordering them changes their integers.
			/// </summary>
			ElementAdded,
			ElementRemoved,
			ElementAddedOrRemoved,
			DocumentInteractive,
			DocumentLoaded,
			DocumentLoading,
			DocumentUnloaded,		
			FrameLoaded,
			FrameUnloaded,
			ObjectCreate,
			ObjectDestroy,
			ObjectShow,
			ObjectHide,
			ObjectReorder,
			ObjectFocus,
			ObjectSelection,
			ObjectSelectionAdd,
			ObjectSelectionRemove,
			ObjectSelectionWithin,
			ObjectStateChange,
			ObjectLocationChange,
			ObjectNameChange,
			ObjectDescriptionChange,
			ObjectValueChange,
			ObjectParentChange,
			ObjectInvoked,
		}

		/// <summary>
		/// Taken from the server once in the constructor; supplies the adapter for every trace and
		/// receives handler exceptions.
		/// </summary>
		private IWindowsProcess mProcess;
		private readonly string mInternetExplorerServerName;
		/// <summary>
		/// Each of these delegate fields is bound to the matching Raise method in the constructor
		/// and set to null in Dispose.
		/// </summary>
		private DocumentLoadedEventDelegate mOnDocumentLoadedDelegate;
		public event EventHandler<InternetExplorerTranslatorDocumentLoadedEventArgs> OnDocumentLoaded;

		private DocumentEventDelegate mOnDocumentLoadingDelegate;
		public event EventHandler<InternetExplorerTranslatorDocumentEventArgs> OnDocumentLoading;

		private DocumentEventDelegate mOnDocumentUnloadedDelegate;
		public event EventHandler<InternetExplorerTranslatorDocumentEventArgs> OnDocumentUnloaded;

		private DocumentEventDelegate mOnFrameLoadedDelegate;
		public event EventHandler<InternetExplorerTranslatorDocumentEventArgs> OnFrameLoaded;

		private DocumentEventDelegate mOnFrameUnloadedDelegate;
		public event EventHandler<InternetExplorerTranslatorDocumentEventArgs> OnFrameUnloaded;
		
		private DocumentElementEventDelegate mOnElementChangedDelegate;
		public event EventHandler<InternetExplorerTranslatorElementEventArgs> OnElementChanged;

		/// <summary>
		/// Reads Process and Name from the server immediately, so a null server throws
		/// NullReferenceException here rather than later.
		/// </summary>
		public InternetExplorerTranslatorEvents(InternetExplorerServer internetExplorerServer)
		{
			this.mProcess = internetExplorerServer.Process;
			this.mInternetExplorerServerName = internetExplorerServer.Name;
			this.mOnDocumentLoadedDelegate      = new DocumentLoadedEventDelegate(RaiseOnDocumentLoaded);
			this.mOnDocumentLoadingDelegate     = new DocumentEventDelegate(RaiseOnDocumentLoading);
			this.mOnDocumentUnloadedDelegate    = new DocumentEventDelegate(RaiseOnDocumentUnloaded);
			this.mOnFrameLoadedDelegate         = new DocumentEventDelegate(RaiseOnFrameLoaded);
			this.mOnFrameUnloadedDelegate       = new DocumentEventDelegate(RaiseOnFrameUnloaded);
			this.mOnElementChangedDelegate      = new DocumentElementEventDelegate(RaiseOnElementChanged);
		}

	    
		public void DocumentLoaded(uint documentId, object document)
		{
			// The {1:X} format writes the document ID in uppercase hexadecimal, so an ID of 255
			// appears as FF in the trace.
			Diagnostic.TraceVerbose(TraceCategory.WEB, this.mProcess.Adapter, null, string.Format("IE Translator({0}) : Document Loaded {1:X} - Enter", mInternetExplorerServerName, documentId));
			RaiseOnDocumentLoaded(documentId, document);
			// Exit is traced even when a handler fails, because RaiseOnDocumentLoaded catches the
			// exception.
			Diagnostic.TraceVerbose(TraceCategory.WEB, this.mProcess.Adapter, null, string.Format("IE Translator({0}) : Document Loaded {1:X} - Exit", mInternetExplorerServerName, documentId));
		}

		public void DocumentLoading(uint documentId)
		{
			Diagnostic.TraceVerbose(TraceCategory.WEB, this.mProcess.Adapter, null, string.Format("IE Translator({0}) : Document Loading {1:X} - Enter", mInternetExplorerServerName, documentId));
			RaiseOnDocumentLoading(documentId);
			Diagnostic.TraceVerbose(TraceCategory.WEB, this.mProcess.Adapter, null, string.Format("IE Translator({0}) : Document Loading {1:X} - Exit", mInternetExplorerServerName, documentId));
		}

		public void DocumentUnloaded(uint documentId)
		{
			Diagnostic.TraceVerbose(TraceCategory.WEB, this.mProcess.Adapter, null, string.Format("IE Translator({0}) : Document Unloaded {1:X} - Enter", mInternetExplorerServerName, documentId));
			RaiseOnDocumentUnloaded(documentId);
			Diagnostic.TraceVerbose(TraceCategory.WEB, this.mProcess.Adapter, null, string.Format("IE Translator({0}) : Document Unloaded {1:X} - Exit", mInternetExplorerServerName, documentId));
		}

		public void FrameLoaded(uint documentId)
		{
			Diagnostic.TraceVerbose(TraceCategory.WEB, this.mProcess.Adapter, null, string.Format("IE Translator({0}) : Frame Loaded {1:X} - Enter", mInternetExplorerServerName, documentId));
			RaiseOnFrameLoaded(documentId);
			Diagnostic.TraceVerbose(TraceCategory.WEB, this.mProcess.Adapter, null, string.Format("IE Translator({0}) : Frame Loaded {1:X} - Exit", mInternetExplorerServerName, documentId));
		}

		public void FrameUnloaded(uint documentId)
		{
			Diagnostic.TraceVerbose(TraceCategory.WEB, this.mProcess.Adapter, null, string.Format("IE Translator({0}) : Frame Unloaded {1:X} - Enter", mInternetExplorerServerName, documentId));
			RaiseOnFrameUnloaded(documentId);
			Diagnostic.TraceVerbose(TraceCategory.WEB, this.mProcess.Adapter, null, string.Format("IE Translator({0}) : Frame Unloaded {1:X} - Exit", mInternetExplorerServerName, documentId));
		}

		/// <summary>
		/// changeType arrives as a raw integer and is converted to
		/// InternetExplorerTranslatorElementChangeType only in RaiseOnElementChanged; the traces
		/// log the number.
		/// </summary>
		public void ElementChanged(uint documentId, int changeType)
		{
			Diagnostic.TraceVerbose(TraceCategory.WEB, this.mProcess.Adapter, null, string.Format("IE Translator({0}) : Element Changed {1:X} (change type:{2}) - Enter", mInternetExplorerServerName, documentId, changeType));
			RaiseOnElementChanged(documentId, changeType);
			Diagnostic.TraceVerbose(TraceCategory.WEB, this.mProcess.Adapter, null, string.Format("IE Translator({0}) : Element Changed {1:X} (change type:{2}) - Exit", mInternetExplorerServerName, documentId, changeType));
		}


		private void RaiseOnDocumentLoaded(uint documentId, object document)
		{
			try
			{
				if (this.OnDocumentLoaded != null)
				{
					// Uses the two-argument args constructor, so the timestamp is the moment of
					// raising and DocumentLoadedType keeps its default.
					this.OnDocumentLoaded(this, new InternetExplorerTranslatorDocumentLoadedEventArgs(document, documentId));
				}
			}
			catch (Exception ex)
			{
				// The exception goes to the process, which surfaces it to its listeners; it does
				// not propagate back to the translator call.
				this.mProcess.RaiseException(ex);
			}
		}

		/// <summary>
		/// The loading, unloaded and frame Raise methods follow the same pattern with the
		/// one-argument document event args.
		/// </summary>
		private void RaiseOnDocumentLoading(uint documentId)
		{
			try
			{
				if (this.OnDocumentLoading != null)
				{
					this.OnDocumentLoading(this, new InternetExplorerTranslatorDocumentEventArgs(documentId));
				}
			}
			catch (Exception ex)
			{
				this.mProcess.RaiseException(ex);
			}
		}

		private void RaiseOnDocumentUnloaded(uint documentId)
		{
			try
			{
				if (this.OnDocumentUnloaded != null)
				{
					this.OnDocumentUnloaded(this, new InternetExplorerTranslatorDocumentEventArgs(documentId));
				}
			}
			catch (Exception ex)
			{
				this.mProcess.RaiseException(ex);
			}
		}

		private void RaiseOnFrameLoaded(uint documentId)
		{
			try
			{
				if (this.OnFrameLoaded != null)
				{
					this.OnFrameLoaded(this, new InternetExplorerTranslatorDocumentEventArgs(documentId));
				}
			}
			catch (Exception ex)
			{
				this.mProcess.RaiseException(ex);
			}
		}

		private void RaiseOnFrameUnloaded(uint documentId)
		{
			try
			{
				if (this.OnFrameUnloaded != null)
				{
					this.OnFrameUnloaded(this, new InternetExplorerTranslatorDocumentEventArgs(documentId));
				}
			}
			catch (Exception ex)
			{
				this.mProcess.RaiseException(ex);
			}
		}

		private void RaiseOnElementChanged(uint documentId, int changeType)
		{
			try
			{
				if (this.OnElementChanged != null)
				{
					// The cast does no range check, so an integer with no matching enum member
					// still reaches handlers as that numeric value.
					this.OnElementChanged(this, new InternetExplorerTranslatorElementEventArgs(documentId, (InternetExplorerTranslatorElementChangeType)changeType));
				}
			}
			catch (Exception ex)
			{
				this.mProcess.RaiseException(ex);
			}
		}

		/// <summary>
		/// Clears references only; handlers attached to the public events stay subscribed.
		/// </summary>
		public void Dispose()
		{
			this.mProcess = null;
			this.mOnDocumentLoadedDelegate = null;
			this.mOnDocumentLoadingDelegate = null;
			this.mOnDocumentUnloadedDelegate = null;
			this.mOnFrameLoadedDelegate = null;
			this.mOnFrameUnloadedDelegate = null;
			this.mOnElementChangedDelegate = null;
		}


		/// <summary>
		/// Private delegate shapes for three kinds of notification: document with object, document
		/// only, and document with change type.
		/// </summary>
		private delegate void DocumentLoadedEventDelegate(uint documentId, object document);
		private delegate void DocumentEventDelegate(uint documentId);
		private delegate void DocumentElementEventDelegate(uint documentId, int changeType);
 	}
}
