/*
 * Watches the designer's UndoEngine and, after each undo, calls back objects implementing
 * IPostUndoTransaction with the UndoInfo records collected for that undo. Undoing starts a fresh
 * list, and AddUndoOperation appends to it. Undone delivers the list to the root component, or
 * otherwise to the root's designer and then to each recorded object that implements the interface.
 * A static counter, shared by all instances, lets callers bracket work with BeginIgnoreChanges and
 * EndIgnoreChanges.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Collections.Generic;
using RaltaRix.Utils.Extensions;
using RaltaRix.Diagnostics;

namespace RaltaRix.Design
{
	/// <summary>
	/// This class is a helper class used to intercept and manage undo logic within runtime components.
	/// </summary>
	/// <remarks>
	/// To use this class you MUST perform the following steps:
	/// 1.  Create an instance of the UndoMonitor class and attach it to the Host.  (Only one shold exist per IDesignerHost instance)
	///		this can be done by adding something similar to that shown below to the actual UndoMonitor contructor.
	///	<code>
	///		((IServiceContainer)host).AddService(typeof(UndoMonitor), this);
	///	</code>
	/// 2.  Add logic the the UndoMonitor Undone event to determine which object(s) need callout notification.  Those objects SHOULD support the IPostUndoTransaction interface.
	/// </remarks>
	public class UndoMonitor : IDisposable
	{
		/// <summary>
		/// Optional; when present, its undo is switched off while the Undone callouts run.
		/// </summary>
		private readonly IDesignerUndo mDesignerUndo;
		private readonly IDesignerHost mDesignerHost;
		private UndoEngine mUndoEngine;
		/// <summary>
		/// Null until the first Undoing event, then replaced with a new list at each Undoing and
		/// filled by AddUndoOperation.
		/// </summary>
		private List<UndoInfo> mTransaction;
		private int mActiveTransactionCount;
		/// <summary>
		/// Static, so the nesting depth is shared by every monitor in the process; IgnoreChanges
		/// reports true while it is above zero.
		/// </summary>
		private static int mIgnoreChangesCount;
		
		/// <summary>
		/// Creates and instance of this class.
		/// </summary>
		/// <param name="serviceProvider"></param>
		public UndoMonitor(IServiceProvider serviceProvider)
		{
			if (serviceProvider == null)
			{
				throw new ArgumentNullException("serviceProvider");
			}
			// The host and UndoEngine are fetched with true, and IDesignerUndo with false; later
			// code treats IDesignerUndo as possibly null.
			mDesignerHost = serviceProvider.GetService<IDesignerHost>(true);
			// Registers this instance with the host, so other code can look it up by the
			// UndoMonitor type.
			mDesignerHost.AddService(typeof(UndoMonitor), this);
			//	Get events of interest.
			mUndoEngine = serviceProvider.GetService<UndoEngine>(true);
			mUndoEngine.Undoing += UndoEngine_Undoing;
			mUndoEngine.Undone += UndoEngine_Undone;
			mDesignerUndo = serviceProvider.GetService<IDesignerUndo>(false);
		}

		#region IDisposable Members

		public void Dispose()
		{
			// Unhooks the engine events so the engine no longer references this instance; a second
			// Dispose does nothing because the engine field is cleared.
			if (mUndoEngine != null)
			{
				mUndoEngine.Undoing -= UndoEngine_Undoing;
				mUndoEngine.Undone -= UndoEngine_Undone;
				mUndoEngine = null;
			}
		}

		#endregion
		
		private void UndoEngine_Undone(object sender, EventArgs e)
		{
			//	Notify the transaction(s).
			mDesignerUndo?.DisableUndo();
			// DisableUndo is paired with EnableUndo in the finally block, so undo is restored even
			// when a callout throws.
			try
			{
				//	Check to see if the root component is to receive the IPostUndoTransaction callout.
				IPostUndoTransaction postUndo = mDesignerHost.RootComponent as IPostUndoTransaction;
				if (postUndo != null)
				{
					// When the root component takes the callout, it receives the whole list and
					// the method returns, so neither the root's designer nor the recorded objects
					// are notified.
					postUndo.OnUndoTransaction(this, null, null, null, mTransaction, mDesignerHost);
					return;
				}

                //	Check its associated designer.
                IDesigner designer = mDesignerHost.GetDesigner(mDesignerHost.RootComponent);
                IPostUndoTransaction postDesignerUndo = designer as IPostUndoTransaction;
                // Unlike the root component, a notified root designer does not stop the loop
                // below.
                if (postDesignerUndo != null)
                {
                    postDesignerUndo.OnUndoTransaction(this, null, null, null, mTransaction, mDesignerHost);
                }

                //	Our root component is not the corrent target.  Go through our managed UndoInfo members and see if any 
                //	of them need to be notified.
                foreach (UndoInfo undoInfo in mTransaction)
				{
					// Only recorded objects that implement IPostUndoTransaction themselves are
					// passed to PostUndoTransaction.
					if (undoInfo.Object as IPostUndoTransaction != null)
					{
						//	We found an object we need to notify.  Parse the UndoInfo instance and call out to 
						//	the object that is the subject of the UndoInfo.
						PostUndoTransaction(undoInfo.Object, undoInfo.PropertyDescriptor, undoInfo.UndoType);
					}
				}
			}
			catch (Exception ex)
			{
				// Any exception from a callout is traced as a warning and published rather than
				// rethrown, so it does not escape the Undone handler.
				Diagnostic.TraceWarning(TraceCategory.DESIGNER, "Encountered non-fatal error performing Undone logic.");
				Diagnostics.Diagnostic.PublishException(ex, null);
			}
			finally
			{
				mDesignerUndo?.EnableUndo();
			}
		}

		private void UndoEngine_Undoing(object sender, EventArgs e)
		{
			// Throws if the counter shows open transactions. Otherwise the counter is reset to
			// zero and a new empty list is started, so each undo collects only its own operations.
			if (mActiveTransactionCount > 0)
			{
				throw new ApplicationException("Received Undoing while transactions are still open.");
			}
			mActiveTransactionCount = 0;
			mTransaction = new List<UndoInfo>();
		}

		/// <summary>
		/// Tries the object itself first, then, for a component, the designer the host gives for
		/// it; any other object is silently skipped.
		/// </summary>
		private void PostUndoTransaction(object obj, PropertyDescriptor prop, UndoType undoType)
		{
			//	If we can convert directly, do it.
			IPostUndoTransaction postUndo = obj as IPostUndoTransaction;
			if (postUndo != null)
			{
				postUndo.OnUndoTransaction(this, obj, prop, undoType, mTransaction, mDesignerHost);
				return;
			}
			//	Otherwise it may be a component w/ the target designer performing operations on our behalf.
			IComponent target = obj as IComponent;
			if (target == null)
			{
				return;
			}
			//	Now lock on to the component's designer and call out.
			IDesigner designer = mDesignerHost.GetDesigner(target);
			postUndo = designer as IPostUndoTransaction;
			if (postUndo != null)
			{
				postUndo.OnUndoTransaction(this, obj, prop, undoType, mTransaction, mDesignerHost);
			}
		}

		public static bool IgnoreChanges
		{
			get
			{
				return (mIgnoreChangesCount > 0);
			}
		}

		/// <summary>
		/// Calls made before the first Undoing event are dropped because the list does not exist
		/// yet. After that, entries go to the current list until the next Undoing replaces it.
		/// </summary>
		public void AddUndoOperation(object obj, PropertyDescriptor member, UndoType undoType)
		{
			//	No undo engine, cant do anything.
			if (mTransaction == null)
			{
				return;
			}
			//	Create it, and we are out to here.
			mTransaction.Add(new UndoInfo(obj, member, undoType));
		}

		public static bool UndoInProgress(IServiceProvider serviceProvider)
		{
			UndoEngine undoEngine = serviceProvider.GetService<UndoEngine>(false);
			// Reports false when no UndoEngine service is found, rather than failing.
			if (undoEngine == null)
			{
				return false;
			}
			return undoEngine.UndoInProgress;
		}
		
		public static void BeginIgnoreChanges()
		{
			// A negative count is left untouched. Otherwise each call adds one level, so two Begin
			// calls need two End calls before IgnoreChanges turns false.
			if (mIgnoreChangesCount < 0)
			{
				//	Out of bounds!
				return;
			}
			mIgnoreChangesCount++;
		}
		
		public static void EndIgnoreChanges()
		{
			// The count never goes below zero here, so extra End calls are ignored.
			if (mIgnoreChangesCount <= 0)
			{
				return;
			}
			mIgnoreChangesCount--;
		}
	}
}
