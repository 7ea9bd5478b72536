using RaltaRix.Design;
using Torrovio.Design.Messages;
using Torrovio.Studio.Shared;

namespace Torrovio.Design.ViewModels
{
    /// <summary>
    /// A designer child view model that works on the design component its designer was opened for
    /// (the data the designer passes when its view model is initialized).
    /// </summary>
    public abstract class DesignComponentChildViewModel : DesignerChildViewModel
    {
        protected DesignComponentChildViewModel()
        { }

        protected DesignComponentChildViewModel(IEventAggregator eventAggregator)
            : base(eventAggregator)
        {
            // the quick add window hands its design component to its toolbox and object explorer this way
            eventAggregator.RegisterHandler<DesignComponentViewModelInitializedMessage>(DesignComponentViewModelInitializedHandler);
        }

        /// <summary>
        /// The design component of the designer.
        /// </summary>
        public IDesignComponent DesignComponent { get; private set; }

        public override void Dispose()
        {
            mEventAggregator?.UnregisterHandler<DesignComponentViewModelInitializedMessage>(DesignComponentViewModelInitializedHandler);
            DesignComponent = null;
            base.Dispose();
        }

        protected internal override void Initialize(object data)
        {
            base.Initialize(data);
            DesignComponent = data as IDesignComponent;
            Initialize();
        }

        protected internal void DesignComponentViewModelInitializedHandler(DesignComponentViewModelInitializedMessage message)
        {
            if (DesignComponent == null)
            {
                // Unregister first to only do this once.
                mEventAggregator.UnregisterHandler<DesignComponentViewModelInitializedMessage>(DesignComponentViewModelInitializedHandler);
                Container = message.Container;
                Initialize(message.DesignComponent);
            }
        }

        /// <summary>
        /// Initializes the view model once its design component is known.
        /// </summary>
        protected virtual void Initialize()
        { }
    }
}
