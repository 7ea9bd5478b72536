using Torrovio.Core.Shared.ViewModels;
using System;
using System.Diagnostics;

namespace Torrovio.Studio.ViewModels.Tabs
{
    /// <summary>
    /// Defines a base tab.
    /// </summary>
    [DebuggerDisplay("{FileName}, Modified = {IsModified}")]
    public abstract class BaseTab : ModelBindableBase
    {
        #region Fields
        /// <summary>
		/// Backing field for FileName
		/// </summary>
		private string mFileName;

		/// <summary>
		/// Backing field for IsSelected
		/// </summary>
		private bool mIsSelected;
        #endregion Fields

        /// <summary>
        /// Each tab supplies its own header; Update raises Header again after a rename.
        /// </summary>
        public abstract string Header { get; }
        /// <summary>
        /// Tabs are closable unless a subclass overrides this.
        /// </summary>
        public virtual bool CanClose { get; } = true;
        public abstract bool IsModified { get; set; }

        public abstract void UpdateHeader(string header);

        public BaseTab(string fileName, bool isReadOnly)
        {
            // An empty name is rejected as well as null, both with ArgumentNullException.
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException(nameof(fileName));
            }

            mFileName = fileName;
            IsReadOnly = isReadOnly;
        }

        /// <summary>
		/// Gets or sets the FileName.
		/// </summary>
		public string FileName
        {
            get { return mFileName; }
            set
            {
                // The setter itself does not validate; only the constructor and Update reject null
                // or empty names.
                mFileName = value;
                RaisePropertyChanged(nameof(FileName));
            }
        }

        /// <summary>
        /// Gets whether the content cannot be modified.
        /// </summary>
        public bool IsReadOnly { get; private set; }

        /// <summary>
        /// Gets or sets whether this is the selected tab (set by the tab strip of TabsView, which shows only the
        /// selected tab's content while every open tab keeps its own).
        /// </summary>
        public bool IsSelected
        {
            get { return mIsSelected; }
            set
            {
                mIsSelected = value;
                RaisePropertyChanged(nameof(IsSelected));
            }
        }

        #region public methods

        public void Update(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException(nameof(fileName));
            }

            FileName = fileName;
            // Header is raised as well, because a new file name can change the text the tab shows.
            RaisePropertyChanged(nameof(Header));
        }

        #endregion public methods
    }
}
