using System;
using System.Collections;
using System.Windows.Data;

namespace Torrovio.Studio.Shared
{
    /// <summary>
    /// A list collection view that stops following its source collection when disposed, so a view model
    /// that is done with the view no longer keeps it up to date with the model.
    /// </summary>
    public class DisposableCollectionView : ListCollectionView, IDisposable
    {
        public DisposableCollectionView(IList list)
            : base(list)
        {
        }

        /// <summary>
        /// Detaches the view from its source collection.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (mDisposed)
            {
                return;
            }

            if (disposing)
            {
                DetachFromSourceCollection();
            }

            mDisposed = true;
        }

        private bool mDisposed;
    }
}
