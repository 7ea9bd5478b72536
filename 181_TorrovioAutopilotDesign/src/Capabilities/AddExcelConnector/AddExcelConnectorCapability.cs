/*
 * Adds an Excel connector component to the project's global container from an autopilot
 * conversation. Execute gets a name from ConnectorName or by asking the user, makes it unique
 * through a globals naming workflow, then asks for a spreadsheet or text file through a browse
 * workflow. Every step checks IsCanceled and stops early. Creation goes through the UI thread
 * invoker to CreateConnector. That method opens the global container's designer and resolves the
 * connector type by its assembly-qualified name. It then creates the component through the
 * designer host, sets its FileName property and records the new id in CreatedConnectorId.
 */
using RaltaRix;
using RaltaRix.ComponentModel;
using RaltaRix.Design;
using Torrovio.Autopilot.Design.Capabilities.Globals;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Shared;
using Torrovio.Design;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using Torrovio.Shared;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Shared.Extensions;
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.IO;

namespace Torrovio.Autopilot.Design.Capabilities.AddExcelConnector
{
    [Service(typeof(IAddExcelConnectorCapability), ServiceType.Singleton, SupportedContainers.All)]
    public class AddExcelConnectorCapability : BaseCapability, IAddExcelConnectorCapability
    {
        /// <summary>
        /// Assembly-qualified name passed to the designer's ITypeResolutionService; if it cannot be
        /// resolved, CreateConnector reports the failure and creates nothing.
        /// </summary>
        private const string EXCEL_CONNECTOR_TYPE = "RaltaRix.Office.Excel.ExcelConnector, RaltaRix.Office.Excel";
        private const string FILE_NAME_PROPERTY = "FileName";

        private readonly IGlobalContainerHelper mGlobalContainerHelper;
        private readonly IComponentDictionaryService mComponentDictionary;
        private readonly IComponentInfoService mComponentInfoService;
        private readonly IDesignerIndexService mDesignerIndexService;
        private readonly IUIThreadInvoker mUIThreadInvoker;

        public AddExcelConnectorCapability(IDIProvider diProvider, IGlobalContainerHelper globalContainerHelper,
            IComponentDictionaryService componentDictionary, IComponentInfoService componentInfoService, 
            IDesignerIndexService designerIndexService, IUIThreadInvoker uiThreadInvoker)
            : base(diProvider)
        {
            mGlobalContainerHelper = globalContainerHelper;
            mComponentDictionary = componentDictionary;
            mComponentInfoService = componentInfoService;
            mDesignerIndexService = designerIndexService;
            mUIThreadInvoker = uiThreadInvoker;
        }

        [CapabilityInput]
        public string ConnectorName { get; set; }

        /// <summary>
        /// Assigned only at the end of a successful CreateConnector and never reset in Execute, so
        /// after an early return or a type-resolution failure it still holds the id from any
        /// earlier run of this singleton.
        /// </summary>
        public ComponentIdentity CreatedConnectorId { get; private set; }

        public override void Execute()
        {
            Logger.LogDebug<AddExcelConnectorCapability>(StudioLoggerConsts.AI, "Executing Add Excel Connector Capability...");

            string name = ConnectorName;
            // Blank or whitespace input counts as no name; this prompt path returns quietly on
            // cancel or a blank answer, without the Cancel and notify sequence used further down.
            if (string.IsNullOrWhiteSpace(name))
            {
                string query = "What should this Excel connector be called?";
                name = AutopilotController.GetUserInput(query);
                if (IsCanceled || string.IsNullOrWhiteSpace(name))
                {
                    return;
                }
            }

            IUniqueGlobalsItemNameWorkflow nameWorkflow = ExecuteWorkflow<IUniqueGlobalsItemNameWorkflow>(name);
            if (IsCanceled)
            {
                return;
            }

            // The workflow's NewName is used only when it reports NameChanged; otherwise the name
            // as entered is kept.
            string uniqueName = nameWorkflow.NameChanged ? nameWorkflow.NewName : name;
            // An empty name after the uniqueness workflow makes the capability cancel itself and
            // tell the controller the cancellation is complete.
            if (string.IsNullOrEmpty(uniqueName))
            {
                Logger.LogInformation<AddExcelConnectorCapability>(StudioLoggerConsts.AI, "User didn't enter a name, canceling add Excel connector.");
                Cancel();
                AutopilotController.NotifyCancellationCompleted(true);
                return;
            }

            // Standard file-dialog filter syntax: description and pattern pairs separated by '|',
            // with several patterns in one pair joined by ';'.
            string filter = "Excel Files (*.xlsx;*.xlsb;*.xltx;*.xlsm;*.xltm;*.xls;*.xlt)|*.xlsx;*.xlsb;*.xltx;*.xlsm;*.xltm;*.xls;*.xlt" +
                "|Csv File (*.csv;*.tsv;*.txt)|*.csv;*.tsv;*.txt" +
                "|OpenDocument File (*.ods;*.ots)|*.ods;*.ots" +
                "|All files (*.*)|*.*";

            IBrowseFileWorkflow browseWorkflow = ExecuteWorkflow<IBrowseFileWorkflow>($"Select an Excel file for '{uniqueName}'.", filter);
            if (IsCanceled)
            {
                return;
            }

            if (string.IsNullOrEmpty(browseWorkflow.SelectedFilePath))
            {
                Logger.LogInformation<AddExcelConnectorCapability>(StudioLoggerConsts.AI, "User canceled file selection, canceling add Excel connector.");
                Cancel();
                AutopilotController.NotifyCancellationCompleted(true);
                return;
            }

            // The designer work in CreateConnector runs through the UI thread invoker and receives
            // only the captured unique name and the chosen path.
            mUIThreadInvoker.Invoke(() =>
            {
                CreateConnector(uniqueName, browseWorkflow.SelectedFilePath);
            });
        }

        private void CreateConnector(string name, string filePath)
        {
            // The global container id is requested with throwOnError set. Its designer is opened
            // before the root component is fetched, and that component's Site then supplies the
            // designer host and type resolver used below.
            ComponentIdentity globalContainerComponentId = mGlobalContainerHelper.GetGlobalContainerId(throwOnError: true);
            mDesignerIndexService.OpenDesigner(globalContainerComponentId.ToString(), false);
            IDesignComponent rootComponent = mComponentDictionary.Get<IDesignComponent>(globalContainerComponentId, true);

            IDesignerHost designerHost = (IDesignerHost)rootComponent.Site.GetService(typeof(IDesignerHost));
            ITypeResolutionService typeResolver = (ITypeResolutionService)rootComponent.Site.GetService(typeof(ITypeResolutionService));

            // Passing false makes ITypeResolutionService return null instead of throwing when the
            // type is unavailable, which leads to the user-facing error response.
            Type connectorType = typeResolver.GetType(EXCEL_CONNECTOR_TYPE, false);
            if (connectorType == null)
            {
                Logger.LogError<AddExcelConnectorCapability>(StudioLoggerConsts.AI, "Failed to resolve type 'RaltaRix.Office.Excel.ExcelConnector, RaltaRix.Office.Excel'.");
                AutopilotController.AddResponse("Unable to create an Excel connector. The required component type is not available.");
                return;
            }

            IComponent connector = designerHost.CreateComponent(connectorType, name);

            // The path is set through TypeDescriptor by property name and wrapped in
            // ExpandableFilePath; if the resolved type has no FileName property, the connector is
            // still created, just without a file.
            PropertyDescriptor filePathProp = TypeDescriptor.GetProperties(connector)[FILE_NAME_PROPERTY];
            if (filePathProp != null)
            {
                filePathProp.SetValue(connector, new ExpandableFilePath(filePath));
            }

            CreatedConnectorId = mComponentInfoService.GetUniqueId(connector);

            AutopilotController.AddResponse($"Added Excel connector '{name}'.");
            Logger.LogInformation<AddExcelConnectorCapability>(StudioLoggerConsts.AI, $"Added Excel connector '{name}' with file '{filePath}'.");
        }
    }
}
