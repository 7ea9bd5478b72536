using System.Diagnostics.CodeAnalysis;
using System.ComponentModel.Design;
using System.ComponentModel;

using Torrovio.Studio.Shared;
using Torrovio.Studio.UI.Controls;

using Torrovio.Core.Shared.Services;

namespace Torrovio.Studio.UI.Editors.ViewModels
{
    /// <summary>
    /// Text editor ViewModel to support sensitive data properties
    /// </summary>
    public class SensitiveDataEditorViewModel : TextBoxEditorViewModel
    {
        private bool mIsSensitive;

        private ISensitiveDataVerifier mSensitiveDataVerifier;
        private IComponentChangeService mComponentChangeService;

        /// <summary>
        /// Initializes a new instance of the <see cref="SensitiveDataEditorViewModel"/>
        /// </summary>
        [ExcludeFromCodeCoverage]
        public SensitiveDataEditorViewModel() : base(null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SensitiveDataEditorViewModel"/>
        /// </summary>
        /// <param name="commandFactory">
        /// Defines a dependency on <see cref="ICommandFactory"/>
        /// </param>
        /// <param name="sensitiveDataVerifier">
        /// Defines a dependency on <see cref="ISensitiveDataVerifier"/>
        /// </param>
        public SensitiveDataEditorViewModel(ICommandFactory commandFactory, ISensitiveDataVerifier sensitiveDataVerifier) : base(commandFactory)
        {
            mSensitiveDataVerifier = sensitiveDataVerifier;
        }

        /// <summary>
        /// Gets or sets IsSensitive to control the masking of property values in the property grid
        /// </summary>
        public bool IsSensitive
        {
            get => mIsSensitive;
            set
            {
                // Mirrored onto the property definition so the grid itself masks the value; other
                // kinds of definition only get the change notification.
                mIsSensitive = value;
                if (PropertyDefinition is CustomPropertyDefinition customPropertyDefinition)
                {
                    customPropertyDefinition.IsSensitive = mIsSensitive;
                }
                RaisePropertyChanged(nameof(IsSensitive));
            }
        }

        public override void Initialize()
        {
            base.Initialize();
            // Masked by default before anything else, so the value stays hidden if the instance is
            // not a component or the verifier call throws.
            IsSensitive = true;
            if (!(Instance is IComponent component))
            {
                return;
            }

            // A component without a site, or a site without the service, skips live re-evaluation;
            // the one-time check below still runs.
            mComponentChangeService = component.Site?.GetService(typeof(IComponentChangeService)) as IComponentChangeService;
            if (mComponentChangeService != null)
            {
                mComponentChangeService.ComponentChanged += OnComponentChanged;
            }

            IsSensitive = mSensitiveDataVerifier.IsSensitive(component);
        }

        // OnComponentChanged re-evaluates IsSensitive when a sensitive member of the component changes
        private void OnComponentChanged(object sender, ComponentChangedEventArgs e)
        {
            
            // A change that names no member is ignored.
            if(e.Member == null)
            {
                return;
            }

            // Only changes to members the verifier deems sensitive trigger a re-check of the whole
            // component.
            if(mSensitiveDataVerifier.IsSensitive(e.Member))
            {
                IsSensitive = mSensitiveDataVerifier.IsSensitive(Instance as IComponent);
            }
        }

        /// <inheritdoc/>
        public override void Dispose()
        {
            base.Dispose();
            if (mComponentChangeService != null)
            {
                // Unsubscribing stops change events from reaching this disposed editor and
                // releases the service's reference to it.
                mComponentChangeService.ComponentChanged -= OnComponentChanged;
                mComponentChangeService = null;
            }

            mSensitiveDataVerifier = null;
        }
    }
}
