using System;
using Torrovio.Studio.Shared;

namespace Torrovio.Studio.ViewModels.Tabs
{
    /// <summary>
    /// Defines a workspace tab.
    /// </summary>
    [TabDesigner(TabAsButtonStyle = true)]
    public class WorkspaceTab : BaseTab
    {

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="WorkspaceTab"/> class.
        /// </summary>
        /// <param name="fileName">The file name.</param>
        public WorkspaceTab(string fileName)
            : base(fileName, false)
        {
        }

        #endregion Constructors

        /// <summary>
        /// Fixed text; UpdateHeader does nothing, so renaming the file never changes it.
        /// </summary>
        public override string Header { get; } = "Project";

        /// <summary>
        /// Overridden with no initializer, so CanClose is false and this tab cannot be closed.
        /// </summary>
        public override bool CanClose { get; }
        public override bool IsModified
        {
            get { return false; }
            // This tab is never modified; assigning IsModified throws NotSupportedException, so
            // callers must not set it here.
            set { throw new NotSupportedException(); }
        }

        #region Update Methods

        /// <summary>
        /// Updates the header.
        /// </summary>
        /// <param name="header">The header.</param>
        public override void UpdateHeader(string header)
        {
        }

        #endregion Update Methods
    }
}
