#region Using Directives

using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;
using RaltaRix.Design;
using Torrovio.Core.Shared;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.UI.Services;
using Torrovio.Design.Messages;
using Torrovio.Shared;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Shared.Extensions;

#endregion Using Directives

namespace Torrovio.Design.ViewModels
{
    /// <summary>
    /// Base of the view models of the designers of one design component (a container, a global container,
    /// a WinForm, a Citrix context ...).
    /// </summary>
    /// <remarks>
    /// The designer's data is its design component. Once it is known, the view model takes the selection
    /// service of the component's designer host, builds the designer's view, and sends
    /// <see cref="DesignComponentViewModelInitializedMessage"/> so that the designer's child view models
    /// (<see cref="DesignComponentChildViewModel"/>) work on the same component;
    /// <see cref="Dispose"/> sends <see cref="DesignComponentViewModelDisposedMessage"/>.
    /// </remarks>
    public abstract class DesignComponentViewModel : DesignerViewModel
    {
        #region Constructors

        [ExcludeFromCodeCoverage]
        protected DesignComponentViewModel()
        { }

        protected DesignComponentViewModel(
            IEventAggregator eventAggregator,
            IDIProvider provider,
            ICommandFactory commandFactory,
            IStateChangeService stateChangeService,
            IDebuggerService debuggerService,
            IDesignerIndexService designerIndexService,
            IWorkspaceSettingsManager workspaceSettingsManager,
            ILogger logger,
            INotificationMessageService notificationService,
            ICommandManagerService commandManagerService)
            : base(eventAggregator, provider, commandFactory, stateChangeService, debuggerService, designerIndexService, workspaceSettingsManager, logger, notificationService, commandManagerService)
        { }

        #endregion

        #region Properties

        /// <summary>
        /// The designed component.
        /// </summary>
        public IDesignComponent DesignComponent { get; private set; }

        /// <summary>
        /// The designer's data is its design component.
        /// </summary>
        public override object Data => DesignComponent;

        /// <summary>
        /// The WPF view of the design component, or null for a designer with a legacy (Windows Forms) view.
        /// </summary>
        public ContentControl DesignComponentView { get; private set; }

        /// <summary>
        /// The legacy (Windows Forms) view of the design component, or null for a designer with a WPF view.
        /// </summary>
        public IComponent LegacyDesignComponentView { get; private set; }

        /// <summary>
        /// The selection service of the design component's designer host.
        /// </summary>
        protected internal ISelectionService SelectionService { get; set; }

        /// <summary>
        /// The verb service of the design component's designer host (its default action runs on a double click).
        /// </summary>
        protected internal Torrovio.Design.Services.IDesignerVerbService DesignerVerbService => DesignComponent?.Site?.GetService<Torrovio.Design.Services.IDesignerVerbService>(false);

        #endregion

        #region Public Methods

        /// <summary>
        /// Passes the command to the command invoker of the design component's designer host;
        /// no command is supported while the designer is read-only.
        /// </summary>
        public override bool IsCommandSupported(CommandType command)
        {
            if (IsReadOnly)
            {
                return false;
            }

            ICommandInvoker invoker = DesignComponent?.Site?.GetService<ICommandInvoker>(false);
            return invoker != null && invoker.IsCommandSupported(command);
        }

        public override void InvokeCommand(CommandType command)
        {
            if (!IsCommandSupported(command))
            {
                return;
            }

            DesignComponent.Site.GetService<ICommandInvoker>(true).InvokeCommand(command);
        }

        public override void Dispose()
        {
            if (SelectionService != null)
            {
                SelectionService.SelectionChanged -= SelectionService_SelectionChanged;
                SelectionService = null;
            }

            if (DesignComponent != null)
            {
                mEventAggregator?.SendMessage(new DesignComponentViewModelDisposedMessage(DesignComponent));
            }

            base.Dispose();

            DesignComponentView = null;
            LegacyDesignComponentView = null;
            DesignComponent = null;
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Takes the design component: the data itself, or the data of the designed file.
        /// </summary>
        protected override void InitializeData(object data)
        {
            base.InitializeData(data);

            IDesignComponent designComponent = data as IDesignComponent ?? (data as FileInformation)?.Data as IDesignComponent;
            if (designComponent == null)
            {
                throw new ApplicationException($"{data} must be of {typeof(IDesignComponent)} type");
            }

            DesignComponent = designComponent;
            if (string.IsNullOrEmpty(mId))
            {
                mId = designComponent.Id?.ToString();
            }
        }

        protected override void InitializeView()
        {
            InitializeDesignerHost();
            DesignComponentView = InitializeDesignComponentView();
            LegacyDesignComponentView = InitializeLegacyDesignComponentView();
        }

        /// <summary>
        /// Takes the services of the design component's designer host the designer works with.
        /// </summary>
        protected virtual void InitializeDesignerHost()
        {
            SelectionService = DesignComponent.Site?.GetService<ISelectionService>(false);
            if (SelectionService != null)
            {
                SelectionService.SelectionChanged += SelectionService_SelectionChanged;
            }
        }

        /// <summary>
        /// Creates the WPF view of the design component.
        /// </summary>
        protected abstract ContentControl InitializeDesignComponentView();

        /// <summary>
        /// Creates the legacy (Windows Forms) view of the design component.
        /// </summary>
        protected abstract IComponent InitializeLegacyDesignComponentView();

        /// <summary>
        /// Called when the selection of the designer host changes; the commands that act on the selection are asked again.
        /// </summary>
        protected virtual void OnSelectionChanged()
        {
            CommandManagerService?.RefreshCommands();
        }

        /// <summary>
        /// Paints the background of the legacy (Windows Forms) view in the given HTML color.
        /// </summary>
        protected void ApplyColor(string color)
        {
            if (LegacyDesignComponentView is System.Windows.Forms.Control control && !string.IsNullOrWhiteSpace(color))
            {
                control.BackColor = System.Drawing.ColorTranslator.FromHtml(color);
            }
        }

        protected override void NotifyInitialized()
        {
            base.NotifyInitialized();
            InitializedMessage(DesignComponent);
        }

        /// <summary>
        /// Sends <see cref="DesignComponentViewModelInitializedMessage"/> for the design component, so that the
        /// child view models that wait for it (a tab loaded later, say) initialize.
        /// </summary>
        protected internal void InitializedMessage(IDesignComponent designComponent)
        {
            if (Container == null || designComponent == null)
            {
                return;
            }

            mEventAggregator?.SendMessage(new DesignComponentViewModelInitializedMessage(Container, designComponent));
        }

        #endregion

        #region Event Handlers

        private void SelectionService_SelectionChanged(object sender, EventArgs e)
        {
            OnSelectionChanged();
        }

        #endregion
    }
}
