/*
 * Makes a block usable as a designer component: it holds the site the designer assigns, and
 * disposing it sets a flag and raises Disposed. Clearing the site while an undo is running also
 * takes the block out of its document.
 */
using RaltaRix.Serialization;
using RaltaRix.TypeManagement;
using RaltaRix.Design;
using System;
using System.ComponentModel;
using System.ComponentModel.Design;

namespace RaltaRix.Automation.Design.ConnectionBlocks
{
	/// <summary>Defines a <see cref="BaseBlock"/> as a <see cref="IComponent"/> so it can be added to an <see cref="IContainer"/> or to another <see cref="IComponent"/>.</summary>
	[DesignTimeVisible(false), ToolboxItem(false), ObjectExplorer(false), PropertyViewer(false), SerializeForUndoOnly(true)]
	public abstract class BaseBlockComponent : BaseBlock, IComponent
	{
		#region Private Members..

		/// <summary>
		/// Null until the designer sites the block, and the Site setter is the only place that
		/// writes it.
		/// </summary>
		private ISite mSite = null;

		/// <summary>
		/// is this <see cref="BaseBlock"/> disposed.
		/// </summary>
		protected bool mIsDisposed;

		#endregion

		#region IComponent Members..

		#region IDisposable Members..

		/// <summary>
		/// Occurs when the component is disposed by a call to the <see cref="BaseBlockComponent.Dispose()" /> method.
		/// </summary>
		public event EventHandler Disposed;

		/// <summary>
		/// Marks this block as disposed and raises the <see cref="Disposed"/> event.
		/// </summary>
		public virtual void Dispose()
		{
			// The flag is set before the event is raised, so handlers already see the block as
			// disposed; the event fires only when someone has subscribed.
			mIsDisposed = true;
			if (this.Disposed != null) this.Disposed(this, EventArgs.Empty);
		}

		#endregion

		/// <summary>Gets or sets the <see cref="Site"/> of the <see cref="IComponent"/>.</summary>
		/// <value>The <see cref="ISite"/> associated with the <see cref="IComponent"/>, or null if the <see cref="IComponent"/>
		/// does not have an <see cref="ISite"/>.</value>
		public ISite Site
		{
			get { return mSite; }
			set
			{ // a null value during an undo transaction also removes the block from its document
				// All three conditions are needed: the block was sited, the new value is null, and
				// the undo monitor reports an undo on the old site; any other assignment just
				// stores the value.
				if (mSite != null && value == null && UndoMonitor.UndoInProgress(mSite))
				{ // in this case we'll also remove it from the document as this is assumed a undo is aborting an add operation
					// The site is cleared before Remove runs, so the block is already unsited when
					// the document removes it.
					mSite = null; base.Document.Remove(this);
				}
				else
				{ mSite = value; }
			}
		}

		#endregion
	}
}
