using System.Windows;
using System.Drawing.Design;
using System.Diagnostics.CodeAnalysis;

using Torrovio.Shared;
using Torrovio.Studio.UI.Editors.Services;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.UI.ViewModels;

namespace Torrovio.Studio.UI.Editors.ViewModels
{
    /// <summary>
    /// Preview editor ViewModel
    /// </summary>
    /// <remarks>
    /// This editor displays a preview image of the underlying color value.
    /// </remarks>
    public class PreviewEditorViewModel : UITypeEditorViewModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PreviewEditorViewModel"/>
        /// </summary>
        [ExcludeFromCodeCoverage]
        public PreviewEditorViewModel() : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PreviewEditorViewModel"/>
        /// </summary>
        /// <param name="commandFactory">
        /// Defines a dependency on <see cref="ICommandFactory"/>
        /// </param>
        /// <param name="editorService">
        /// Defines a dependency on <see cref="IUIEditorService"/>
        /// </param>
        /// <param name="messageService">
        /// Defines a dependency on <see cref="IMessageService"/>
        /// </param>
        public PreviewEditorViewModel(ICommandFactory commandFactory, IUIEditorService editorService, IMessageService messageService) : base(commandFactory, editorService, messageService)
        {
        }
    }
}
