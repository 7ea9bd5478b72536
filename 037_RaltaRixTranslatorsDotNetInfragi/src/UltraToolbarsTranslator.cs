using System;
using System.Collections;
using System.Reflection;
using RaltaRix.Translators.DotNet.Virtual;
using RaltaRix.Translators.DotNet.WindowsForms;
using RaltaRix.Virtual.Interfaces;
using Torrovio.Interop;
using Torrovio.Remoting;
using Translators.DotNet.Common;

namespace RaltaRix.Translators.DotNet.Infragistics
{
    using TraceLevel = Torrovio.Interop.TraceLevel;
    /// <summary>
    /// Translates the dock area of an Infragistics UltraToolbarsManager (reached by reflection) as a virtual tool bar:
    /// its toolbars are the groups, a tool is found by the caption of its shared properties and clicked by its
    /// default action, as UltraPopupTranslator clicks the tools of a popup.
    /// </summary>
    public class UltraToolbarsTranslator : BaseControlTranslator, IVirtualToolBar
    {
        #region Constructors

        public UltraToolbarsTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService)
            : base(virtualBroker, invokeManagementService) { }

        #endregion

        #region Fields

        private const string LOG_MESSAGE = "UltraToolbarsTranslator.{0}: Failed to get {1}";
        private const string ULTRA_TOOLBARS_DOCK_AREA_TYPE = "Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea";
        private const string POPUP_TOOL_BASE_TYPE = "Infragistics.Win.UltraWinToolbars.PopupToolBase";

        #endregion

        #region Overridden Properties

        public override bool Supports(object o)
        {
            if (o == null || !Utilities.IsSubclassOf(o.GetType(), ULTRA_TOOLBARS_DOCK_AREA_TYPE))
            {
                return false;
            }

            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, "UltraToolbarsTranslator.Supports: {0} in {1}", o.GetType(), o.GetType().Module.Name);

            return true;
        }

        public override string VirtualInterfaceTypeName(object o)
        {
            return Supports(o) ? "RaltaRix.Virtual.Interfaces.IVirtualToolBar,RaltaRix.Virtual.Interfaces" : string.Empty;
        }

        public override string TargetTypeName(object o)
        {
            return Supports(o) ? "RaltaRix.Adapters.Virtual.VirtualTargets.VirtualToolBar, RaltaRix.Adapters.Virtual" : string.Empty;
        }

        #endregion

        #region IVirtualToolbar Implementation

        public virtual int GetGroupCount(ref ObjectUri o)
        {
            object manager = GetToolbarsManager(o, "GetGroupCount");

            object toolbarsObj;
            object countObj;
            if (!Utilities.GetProperty(manager, null, "Toolbars", out toolbarsObj) || toolbarsObj == null
                || !Utilities.GetProperty(toolbarsObj, null, "Count", out countObj) || countObj == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, LOG_MESSAGE, "GetGroupCount", "'Toolbars.Count'");
                return 0;
            }
            return (int)countObj;
        }

        public virtual void PerformClick(ref ObjectUri o, string buttonText)
        {
            object tool = FindTool(GetToolbarsManager(o, "PerformClick"), buttonText, "PerformClick");

            object resultAsObject;
            if (!Utilities.InvokeMethod(tool, null, "DoDefaultAction", out resultAsObject, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic))
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, LOG_MESSAGE, "PerformClick", "'DoDefaultAction'");
            }
        }

        public virtual void ShowDropDownMenu(ref ObjectUri o, string buttonText)
        {
            object tool = FindTool(GetToolbarsManager(o, "ShowDropDownMenu"), buttonText, "ShowDropDownMenu");
            if (!Utilities.IsSubclassOf(tool.GetType(), POPUP_TOOL_BASE_TYPE))
            {
                throw new NotSupportedException("'" + buttonText + "' has no drop-down menu");
            }

            object resultAsObject;
            if (!Utilities.InvokeMethod(tool, null, "DropDown", out resultAsObject))
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, LOG_MESSAGE, "ShowDropDownMenu", "'DropDown'");
            }
        }

        #endregion

        #region Private Methods

        object GetToolbarsManager(ObjectUri o, string methodName)
        {
            var dockArea = Broker.GetObjectFromId(o.Id);
            if (dockArea == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, LOG_MESSAGE, methodName, "UltraToolbarsDockArea");
                throw new ArgumentNullException("o");
            }

            object manager;
            if (!Utilities.GetProperty(dockArea, null, "ToolbarsManager", out manager) || manager == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, LOG_MESSAGE, methodName, "'ToolbarsManager'");
                throw new InvalidOperationException("The dock area has no toolbars manager");
            }
            return manager;
        }

        // The tool of the manager whose caption is buttonText (case ignored, as UltraPopupTranslator compares).
        object FindTool(object manager, string buttonText, string methodName)
        {
            object toolsObj;
            if (!Utilities.GetProperty(manager, null, "Tools", out toolsObj) || !(toolsObj is IEnumerable))
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, LOG_MESSAGE, methodName, "'Tools'");
                throw new InvalidOperationException("The toolbars manager has no tools");
            }

            foreach (object tool in (IEnumerable)toolsObj)
            {
                object sharedProps;
                object caption;
                if (Utilities.GetProperty(tool, null, "SharedProps", out sharedProps) && sharedProps != null
                    && Utilities.GetProperty(sharedProps, null, "Caption", out caption) && caption != null
                    && ((string)caption).Equals(buttonText, StringComparison.InvariantCultureIgnoreCase))
                {
                    return tool;
                }
            }

            throw new ArgumentException("No tool with the caption '" + buttonText + "'", "buttonText");
        }

        #endregion
    }
}
