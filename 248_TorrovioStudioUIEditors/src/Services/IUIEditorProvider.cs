using System;

namespace Torrovio.Studio.UI.Editors.Services
{
    /// <summary>
    /// Provides a design-time service used as an <see cref="IServiceProvider"/> on all component <see cref="System.ComponentModel.Design.IDesigner"/>s.
    /// </summary>
    public interface IUIEditorProvider : IServiceProvider
    {
        /// <summary>
        /// Initializes the "context" used by the editors.
        /// </summary>
        /// <param name="serviceProvider">An instance of <see cref="IServiceProvider"/></param>
        /// <param name="editorViewService">The currenlty active <see cref="IUIEditorViewService"/></param>
        void Initialize(IServiceProvider serviceProvider, IUIEditorViewService editorViewService);
    }
}
