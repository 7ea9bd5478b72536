using RaltaRix.Design;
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
        { }

        /// <summary>
        /// The design component of the designer.
        /// </summary>
        public IDesignComponent DesignComponent { get; private set; }

        public override void Dispose()
        {
            DesignComponent = null;
            base.Dispose();
        }

        protected internal override void Initialize(object data)
        {
            base.Initialize(data);
            DesignComponent = data as IDesignComponent;
            Initialize();
        }

        /// <summary>
        /// Initializes the view model once its design component is known.
        /// </summary>
        protected virtual void Initialize()
        { }
    }
}
