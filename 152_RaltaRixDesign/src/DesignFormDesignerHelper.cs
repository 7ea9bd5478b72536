/*
 * Supports a form designer by plugging into its host. Initialize registers the object as the
 * host's ICopyPasteSerialization service, keeps the host's undo engine and adds a verb that
 * navigates from the primary selection to its usages. The serialization service sets and clears
 * the paste flags around deserialization. Copy filtering keeps only Controls that have no selected
 * ancestor. Undo can be suspended in nested calls, and a counter decides when the engine's saved
 * state is touched.
 */
namespace RaltaRix.Design
{
	using System;
	using System.Collections;
    using System.Linq;
    using System.Windows.Forms;

	using System.ComponentModel;
	using System.ComponentModel.Design;
	using System.ComponentModel.Design.Serialization;

	using RaltaRix.Utils.Extensions;

	public class DesignFormDesignerHelper : IDisposable, IDesignerHelper, ICopyPasteSerialization, IDesignerUndo 
	{
		// Fields
		//
		private IDesignerHost mDesignerHost;
		private IMenuCommandService mMenuCommandService;
		private UndoEngine mUndoEngine;
		/// <summary>
		/// Nesting depth of DisableUndo calls. The engine is switched only when the depth leaves
		/// zero or ends at zero.
		/// </summary>
		private int mUndoCount;
		/// <summary>
		/// Engine Enabled value captured by the outermost DisableUndo, or by EnableUndo, and put
		/// back by RestoreUndo.
		/// </summary>
		private bool mUndoStatus;

		private bool mPasteDeserializationInProgress;
		private bool mPasteTransactionInProgress;
		private const string FIND_USAGES = "Find Usages";

		//IDisposable
		private bool mDisposed;
		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		/// <summary>
		/// Sets mDisposed even when called with false, so a later Dispose(true) skips the host
		/// cleanup.
		/// </summary>
		protected virtual void Dispose(bool disposing) {
			if (!mDisposed) {
				if (disposing) {
					if (mDesignerHost != null) {
						RootDesignerHelper.UnloadCleanup(mDesignerHost);
						mDesignerHost = null;
					}
					mMenuCommandService = null;
					mUndoEngine = null;
				}
			}
			mDisposed = true;
		}

		//IDesignerHelper
		bool IDesignerHelper.Pasting { get { return mPasteDeserializationInProgress; } }
		void IDesignerHelper.Initialize(IDesignerHost host) {
			mDesignerHost = host ?? throw new ArgumentNullException("host");

			// Registering this object as a service lets DesignerSerializationService find it when
			// the root designer does not implement ICopyPasteSerialization itself.
			mDesignerHost.AddService(typeof(ICopyPasteSerialization), this);
			mUndoEngine = mDesignerHost.GetService<UndoEngine>(true);

			// The verb carries DesignerCommands.NavigateTo as its command ID and runs OnNavigateTo
			// when invoked.
			var findUsages = new DesignerVerb(FIND_USAGES, new EventHandler(OnNavigateTo), DesignerCommands.NavigateTo);
			mMenuCommandService = mDesignerHost.GetService<IMenuCommandService>(true);
			mMenuCommandService.AddCommand(findUsages);
		}

		//ICopyPasteSerialization
		bool ICopyPasteSerialization.PasteTransactionInProgress { get { return mPasteTransactionInProgress; } }
		bool ICopyPasteSerialization.PasteDeserializationInProgress { get { return mPasteDeserializationInProgress; } }
		void ICopyPasteSerialization.StartPasteDeserialization() {
			mPasteDeserializationInProgress = true;
		}
		void ICopyPasteSerialization.EndPasteDeserialization() {
			mPasteDeserializationInProgress = false;
		}
		void ICopyPasteSerialization.StartPasteTransaction() {
			mPasteTransactionInProgress = true;
		}
		void ICopyPasteSerialization.EndPasteTransaction() {
			mPasteTransactionInProgress = false;
		}
		/// <summary>
		/// Returns null as soon as the helper itself is among the objects, which makes Serialize
		/// return null. Otherwise it keeps only Controls, dropping non-Controls and any Control
		/// whose ancestor is also in the collection; for example, a panel and its child button
		/// yield just the panel.
		/// </summary>
		ICollection ICopyPasteSerialization.GetSelectedComponents(ICollection objects) {
			ArrayList validObjects = new ArrayList(objects.Count);
			foreach(object obj in objects) {
				if (obj == this) {
					return null;
				}
				
				if(obj is Control control) {			
					// see if this guy has any parents selected.  If so, we don't want to upgrade.
					bool parentFound = false;
					// Each Control is compared against every other object, so the cost grows with
					// the square of the selection size.
					foreach(Object other in objects) {
						if (obj != other && IsParentControl(control, other)) {
							parentFound = true;
							break;
						}
					}
				
					if (!parentFound) {
						validObjects.Add(obj);
					}
                }
			}	
			
			return validObjects;
		}

		void ICopyPasteSerialization.StartCopySerialization() { }
		void ICopyPasteSerialization.EndCopySerialization() { }

		//IDesignerUndo
		public event EventHandler Undoing;
		public event EventHandler Undone;
		bool IDesignerUndo.SupportsUndo() { return true; }
		/// <summary>
		/// Each call undoes one level of DisableUndo. When the depth reaches zero, it records the
		/// current engine state and forces the engine on, whereas RestoreUndo puts the saved state
		/// back.
		/// </summary>
		void IDesignerUndo.EnableUndo() {
			if(mUndoCount > 0) {
				mUndoCount--;
			}
			if(mUndoCount > 0) {
				return;
			}

			mUndoStatus = mUndoEngine.Enabled;
			mUndoEngine.Enabled = true;
		}
		/// <summary>
		/// Only the outermost call saves the state and turns the engine off. Example: Disable twice
		/// gives depth 2; the first RestoreUndo leaves depth 1 and the engine off, and the second
		/// reaches 0 and restores the saved state.
		/// </summary>
		void IDesignerUndo.DisableUndo() {
			if(mUndoCount == 0) {
				mUndoStatus = mUndoEngine.Enabled;
				mUndoEngine.Enabled = false;
			}
			mUndoCount ++;
		}
		void IDesignerUndo.RestoreUndo() {
			if(mUndoCount > 0) {
				mUndoCount--;
			}
			if(mUndoCount > 0) {
				return;
			}
			mUndoEngine.Enabled = mUndoStatus;	
		}

		//Event handlers
		private void OnNavigateTo(object sender, EventArgs e) {
			// Acts only on the primary selection; a component with no unique id is ignored.
			ISelectionService selectionService = mDesignerHost.GetService<ISelectionService>(true);
			if (selectionService.SelectionCount > 0) {
				IComponent component = selectionService.PrimarySelection as IComponent;
				if (component != null) {
					ComponentIdentity identity = ExtendedProperty.GetUniqueId(component);
					if (ComponentIdentity.IsNullOrEmpty(identity))
						return;

					INavigatorService navigator = mDesignerHost.GetService<INavigatorService>(true);
					
					navigator.NavigateTo(identity);
				}
			}
		}

		//Helpers
		private bool IsParentControl(Control control, object parent) {
			if (control == null) {
				return false;
			}
			
			if (parent == control) {
				return true;
			}
			
			return IsParentControl(control.Parent, parent);
		}
	}
} //Namespace
