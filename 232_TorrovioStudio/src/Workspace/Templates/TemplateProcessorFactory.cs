using System;
using Torrovio.Core.Shared;
using Torrovio.Shared;
using Torrovio.Studio.Shared.Models;

namespace Torrovio.Studio.Workspace.Templates
{
    /// <summary>
    /// Creates an instance of the specified template processor implementation.
    /// </summary>
    [Registration(RegistrationType.Singleton)]
    public class TemplateProcessorFactory
        : ITemplateProcessorFactory
    {
        private readonly IDIProvider mDIProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="TemplateProcessorFactory" /> class.
        /// </summary>
        /// <param name="diProvider">The service for DI instances.</param>
        public TemplateProcessorFactory(IDIProvider diProvider)
        {
            mDIProvider = diProvider;
        }

        /// <summary>
        /// Creates a <see cref="ITemplateProcessor" /> based upon the type of wizard.
        /// </summary>
        /// <param name="wizardType">The type of wizard.</param>
        /// <returns>Returns <see cref="ITemplateProcessor" />.</returns>
        public ITemplateProcessor CreateTemplateProcessor(TemplateWizardType wizardType)
        {
            switch (wizardType)
            {
                // Default, GPT5 and APIService wizards all share the default processor.
                case TemplateWizardType.Default:
                case TemplateWizardType.GPT5:
                case TemplateWizardType.APIService:
                    // The instance comes from the DI provider, so whether it is shared depends on
                    // how the processor is registered.
                    return mDIProvider.GetInstance<IDefaultTemplateProcessor>();
                case TemplateWizardType.Web:
                    return mDIProvider.GetInstance<IWebTemplateProcessor>();
                // Any other value throws, including enum members added later and undefined integer
                // casts.
                default:
                    throw new ArgumentOutOfRangeException(nameof(wizardType), wizardType, "Unsupported template wizard type.");
            }
        }
    }
}
