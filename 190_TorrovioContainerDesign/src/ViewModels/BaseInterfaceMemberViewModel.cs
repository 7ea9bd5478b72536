/*
 * Gives interface member view models a common base that, during Initialize, resolves the scoped
 * member selection service from the container and exposes it to subclasses. The second constructor
 * hands the event aggregator to the base class.
 */
using System.Diagnostics.CodeAnalysis;
using Torrovio.Container.Design.Services;
using Torrovio.Design.ViewModels;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Studio.Shared;

namespace Torrovio.Container.Design.ViewModels
{
    public abstract class BaseInterfaceMemberViewModel : DesignComponentChildViewModel
    {
        [ExcludeFromCodeCoverage]
        public BaseInterfaceMemberViewModel()
        {
        }
        public BaseInterfaceMemberViewModel(IEventAggregator eventAggregator)
            : base(eventAggregator)
        { }
        #region Override Methods

        protected override void Initialize()
        {
            base.Initialize();
            // Resolved only here, so the property stays null until Initialize has run and
            // subclasses must not read it from their constructors.
            ScopedMemberSelectionService = Container.GetInstance<IScopedMemberSelectionService>();
        }

        #endregion

        #region Properties

        protected internal IScopedMemberSelectionService ScopedMemberSelectionService { get; private set; }

        #endregion
    }
}
