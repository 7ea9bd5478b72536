using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing.Design;
using System.ComponentModel;
using System.ComponentModel.Design;
using RaltaRix.Diagnostics;

namespace RaltaRix.Design
{
    /// <summary>
    /// Base class for collection editors that are used to edit collections that implement <see cref="IReplaceableCollection"/>.
    /// </summary>
    public class ReplaceableCollectionEditor : CollectionEditor
    {
        #region constructors...
        /// <summary>
        /// Initializes a new instance of <see cref="ReplaceableCollectionEditor"/>.
        /// </summary>
        /// <param name="type"></param>
        public ReplaceableCollectionEditor(Type type) : base(type) { }
        #endregion

        #region UITypeEditor...
        /// <summary>
        /// Invoked to edit the value.
        /// </summary>
        /// <param name="context">The editor context.</param>
        /// <param name="provider">The provider.</param>
        /// <param name="value">The type to edit.</param>
        /// <returns>The edited type.</returns>
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
			#region Parameter Validation
			if (value == null) throw new ArgumentNullException("value");
			IReplaceableCollection replaceable = value as IReplaceableCollection;
			if (replaceable == null) throw new ApplicationException("value is not IReplaceableCollection.");
			#endregion
            UndoMonitor.BeginIgnoreChanges();  //Dont want to pollute History.
            // Reset on every edit, because CancelChanges sets it and the editor instance can be
            // reused.
            mCancelled = false;
            try
            {
                // The collection must also implement ICloneable, or this cast throws. The dialog
                // edits the clone, and the original gets the items once, through ReplaceItems,
                // only when not cancelled.
                object clone = ((ICloneable)replaceable).Clone();  
                base.EditValue(context, provider, clone);

                if (!mCancelled)
                {
                    replaceable.ReplaceItems(clone);
                }
            }
            finally
            {
                // Runs even if the dialog or ReplaceItems throws, keeping BeginIgnoreChanges and
                // EndIgnoreChanges balanced.
                UndoMonitor.EndIgnoreChanges();
            }

			// The original instance is returned after being updated in place, so the property
			// keeps the same reference.
			return value;
        }

		/// <summary>
		/// Invoked if editing is canceleed
		/// </summary>
		protected override void CancelChanges()
        {
            // Set before the base call so that EditValue skips ReplaceItems.
            mCancelled = true;
	        base.CancelChanges();
        }
        #endregion

        #region Fields...
		/// <summary>
		/// True if editing is cancelled, false if not
		/// </summary>
		private bool mCancelled;
        #endregion
	}
}
