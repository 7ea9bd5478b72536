/*
 * Base class for child view models that get their designer identity from messages on an event
 * aggregator they share with a parent. The constructor subscribes to designer-initialized and
 * designer-disposed messages. The first initialized message supplies the container and Id, and
 * then Initialize reads the read-only state. A disposed message carrying the same Id tears the
 * child down through Dispose, which unregisters both handlers and clears the container and Id.
 * Subclasses can override Initialize and Dispose to add their own setup and cleanup.
 */
#region Using Directives

using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.Design.Messages;
using Torrovio.Shared;
using Torrovio.Studio.Shared;

#endregion Using Directives

namespace Torrovio.Design.ViewModels
{
    /// <summary>
    /// Parent class for a child view model that will be used for internal design views
    /// such as the reference list view for Flow Actions
    /// </summary>
    /// <remarks>
    /// This class handles basic designer initialization logic from an event aggregator (assumed to be created by the parent view model, which is
    /// then passed to the child).
    /// </remarks>
    public abstract class DesignerChildViewModel : BindableBase, IDisposable
    {
        #region Protected Variables

        /// <summary>
        /// Shared with subclasses; it is null after Dispose, or always when the parameterless
        /// constructor was used.
        /// </summary>
        protected IEventAggregator mEventAggregator;
        private Visibility mVisibility;
        private bool mIsReadOnly = false;

        #endregion

        #region Public Properties

        public IDIContainer Container { get; protected set; }

        public string Id { get; private set; }

        /// <summary>
        /// Indicate whether this designer tab is visible.
        /// </summary>
        public Visibility Visibility
        {
            get { return mVisibility; }
            set
            {
                mVisibility = value;
                RaisePropertyChanged("Visibility");
            }
        }

        public bool Enabled
        {
            // Only Visible counts as enabled, so Hidden and Collapsed both read as false.
            get { return this.Visibility == Visibility.Visible; }
        }

        /// <summary>
        /// Determines whether this view is in read-only mode.
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                return this.mIsReadOnly;
            }
            protected internal set
            {
                this.mIsReadOnly = value;
                RaisePropertyChanged("IsReadOnly");
            }
        }

        #endregion

        #region Constructors
        /// <summary>
        /// This constructor leaves the aggregator null, so no handlers are registered and Dispose
        /// skips the unregister step.
        /// </summary>
        [ExcludeFromCodeCoverage]
        protected DesignerChildViewModel()
        { }

        public DesignerChildViewModel(IEventAggregator eventAggregator)
        {
            this.mEventAggregator = eventAggregator;

            mEventAggregator.RegisterHandler<DesignerViewModelInitializedMessage>(DesignerViewModelInitializedHandler);
            mEventAggregator.RegisterHandler<DesignerViewModelDisposedMessage>(DesignerViewModelDisposedHandler);
        }

        #endregion

        #region Public Methods
        public virtual void Dispose()
        {
            // The null check lets Dispose run more than once; later calls only clear Container and
            // Id again.
            if (mEventAggregator != null)
            {
                mEventAggregator.UnregisterHandler<DesignerViewModelInitializedMessage>(DesignerViewModelInitializedHandler);
                mEventAggregator.UnregisterHandler<DesignerViewModelDisposedMessage>(DesignerViewModelDisposedHandler);
                mEventAggregator = null;
            }
            Container = null;
            Id = null;
        }

        #endregion

        #region Protected Methods
        protected internal virtual void Initialize(object data)
        {
            // Without an Id there is no designer to look up, so IsReadOnly keeps its current
            // value, which is false by default.
            if(string.IsNullOrEmpty(this.Id))
            {
                return;
            }

            // Container must be set before this point; the initialized handler assigns it just
            // before calling Initialize.
            IDesignerIndexService designerIndexService = this.Container.GetInstance<IDesignerIndexService>();
            //Check whether it is New / ReadOnly designer
            this.IsReadOnly = designerIndexService.IsDesignerReadOnly(this.Id);
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Handle designer view model initialized event for a specific view model.
        /// </summary>
        /// <param name="message"></param>
        protected internal void DesignerViewModelInitializedHandler(DesignerViewModelInitializedMessage message)
        {
            // Only the first initialized message is taken, and its Id is not checked, so whichever
            // designer publishes first claims this child.
            if (this.Id == null)
            {
                // Unregister first to only do this once.
                mEventAggregator.UnregisterHandler<DesignerViewModelInitializedMessage>(DesignerViewModelInitializedHandler);
                // Container and Id are assigned before Initialize, because Initialize resolves a
                // service from Container and returns early on an empty Id.
                this.Container = message.Container;
                this.Id = message.Id;
                this.Initialize(message.Data);
            }
        }

        /// <summary>
        /// Handle designer view model disposed event for a specific view model.
        /// </summary>
        /// <param name="message"></param>
        protected internal void DesignerViewModelDisposedHandler(DesignerViewModelDisposedMessage message)
        {
            // The strings are compared by value; a child still waiting for initialization has a
            // null Id and matches only a message whose Id is also null.
            if (this.Id == message.Id)
            {
                // Unregister first to only do this once.
                mEventAggregator.UnregisterHandler<DesignerViewModelDisposedMessage>(DesignerViewModelDisposedHandler);
                // Dispose unregisters both handlers again and nulls the aggregator, so no later
                // message reaches this child.
                this.Dispose();
            }
        }

        #endregion
    }
}
