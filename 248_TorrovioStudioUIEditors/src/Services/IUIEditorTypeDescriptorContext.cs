using System.ComponentModel;

namespace Torrovio.Studio.UI.Editors.Services
{
    /// <summary>
    /// Provides the contract for "service context" used during various editor display modals.
    /// Establishes consistent hooks for this information.
    /// </summary>
    public interface IUIEditorTypeDescriptorContext : ITypeDescriptorContext
    {
        /// <summary>
        /// Suspends changes.
        /// </summary>
        void SuspendComponentChanges();

        /// <summary>
        /// Resumes changes.
        /// </summary>
        void ResumeComponentChanges();

        /// <summary>
        /// Gets or sets a value indicating whether changes are suspended.
        /// </summary>
        /// <returns><c>True</c> if component changes are suspended; otherwise, <c>False</c>.</returns>
        bool ChangesSuspended { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the <see cref="PropertyDescriptor"/>
        /// is modified.  
        /// </summary>
        /// <returns><c>True</c> if the <see cref="PropertyDescriptor"/> is modified; otherwise, <c>False</c>.</returns>
        bool Modified { get; set; }
    }
}
