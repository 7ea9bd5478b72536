/*
 * Shows a dismissible AI banner: InitializeControl stores the identity of the component the banner
 * belongs to, and DismissCommand hides the banner and broadcasts that identity through the event
 * aggregator. InitializeControl needs to run before dismissal, otherwise the message carries
 * whatever default the identity field holds.
 */
using Torrovio.Core.Shared.Services;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.Design.Messages;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Studio.Shared;
using RaltaRix.Design;
using System;
using System.Windows.Input;

namespace Torrovio.Autopilot.Design.ViewModels
{
    /// <summary>
    /// View model for the <see cref="AIBannerView"/>.
    /// </summary>
    [Service(typeof(AIBannerViewModel), ServiceType.Transient)]
    public class AIBannerViewModel : ModelBindableBase, IControlInitializer
    {
        /// <summary>
        /// Used only by DismissExecute to publish the dismissal message.
        /// </summary>
        private readonly IEventAggregator mEventAggregator;
        /// <summary>
        /// Set by InitializeControl; until then it keeps its default value.
        /// </summary>
        private ComponentIdentity mId;

        /// <summary>
        /// Initializes a new instance of the <see cref="AIBannerViewModel"/> type.
        /// </summary>
        /// <param name="diProvider">The DI Provider</param>
        /// <param name="commandFactory">The command factory.</param>
        /// <param name="eventAggregator">The event aggregator.</param>
        public AIBannerViewModel(IDIProvider diProvider, ICommandFactory commandFactory, IEventAggregator eventAggregator) : base(diProvider)
        {
            this.mEventAggregator = eventAggregator;
            this.DismissCommand = commandFactory.CreateCommand(DismissExecute);
        }

        /// <summary>
        /// Gets the dismiss command.
        /// </summary>
        public ICommand DismissCommand { get; }

        /// <inheritdoc/>
        public void InitializeControl(object arguments = null)
        {
            if (arguments == null)
            {
                throw new ArgumentNullException(nameof(arguments));
            }

            // Null is rejected separately above, so callers get ArgumentNullException for null and
            // ArgumentException for any other type.
            if (!(arguments is ComponentIdentity id))
            {
                throw new ArgumentException($"Arguments must be of type {nameof(ComponentIdentity)}.", nameof(arguments));
            }

            this.mId = id;
        }

        private void DismissExecute(object parameter)
        {
            // The banner hides itself locally before any subscriber is notified.
            this.IsVisible = false;
            // Subscribers use the Id stored by InitializeControl to tell which component's banner
            // was dismissed.
            this.mEventAggregator.SendMessage<AIBannerDismissedMessage>(new AIBannerDismissedMessage { Id = this.mId });
        }
    }
}
