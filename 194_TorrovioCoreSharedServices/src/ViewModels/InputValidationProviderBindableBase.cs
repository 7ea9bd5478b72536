using Torrovio.Shared;

namespace Torrovio.Core.Shared.ViewModels
{
    /// <summary>
    /// Base of the view models of pages and dialogs whose input is validated as a whole (an options page, an
    /// upgrade dialog): errors, information and warnings are raised to the host through
    /// <see cref="Validation.IInputValidationProvider.MessageReceived"/>.
    /// </summary>
    public abstract class InputValidationProviderBindableBase : ModelBindableBase
    {
        protected InputValidationProviderBindableBase()
        {
        }

        protected InputValidationProviderBindableBase(IDIProvider serviceProvider)
            : base(serviceProvider)
        {
        }
    }
}
