/*
 * Builds a ControlModel tree that mirrors an IControl hierarchy, taking each node's id and name
 * from the component info service. The root is always named "item", and each descendant gets a
 * dotted path name built from its parent's path, so every node carries its full route from the
 * root. The recursion is depth-first: a child's whole subtree is built before the child is added
 * to its parent.
 */
using System;
using Torrovio.Applications.Design.Models;
using Torrovio.Core.ComponentServices;
using Torrovio.RaltaRix;
using Torrovio.Studio.Shared.Extensions;

namespace Torrovio.Applications.Design.Services
{
#pragma warning disable SA1206 // Declaration keywords should follow order
    [Service(typeof(IControlModelFactory), ServiceType = ServiceType.Global, SupportedContainers = SupportedContainers.Designer)]
    #pragma warning restore SA1206 // Declaration keywords should follow order
    public class ControlModelFactory : IControlModelFactory
    {
        #region Constants ..................................

        private const string ROOT_CONTROL_NAME = "item";

        #endregion

        #region Member Variables ...........................

        private readonly IComponentInfoService mComponentInfoService;

        #endregion

        #region Constructor ................................

        public ControlModelFactory(IComponentInfoService componentInfoService)
        {
            this.mComponentInfoService = componentInfoService;
        }

        #endregion

        #region Public Methods .............................

        public ControlModel CreateControlModel(global::RaltaRix.Adapters.IControl control)
        {
            if (control == null)
            {
                throw new ArgumentNullException(nameof(control));
            }

            var rootControl = new ControlModel();
            // CompId is the string form of the component's unique id, the same value
            // ControlModelService compares when searching the tree.
            rootControl.CompId = this.mComponentInfoService.GetUniqueId(control).ToString();
            rootControl.ComponentName = ROOT_CONTROL_NAME;
            rootControl.SimpleSubControlName = ROOT_CONTROL_NAME;

            control.Controls.ForEach<global::RaltaRix.Adapters.IControl>(c => this.AddChildControlModel(rootControl, c, rootControl.ComponentName), false);

            return rootControl;
        }

        #endregion

        #region Private Methods ............................

        private void AddChildControlModel(ControlModel parentControlModel, global::RaltaRix.Adapters.IControl childControl, string parentControlName)
        {
            var childControlName = this.mComponentInfoService.GetName(childControl);
            // Example: under the root, a child named Grid gets "item.Grid", and its child Cell
            // gets "item.Grid.Cell"; only an empty or whitespace parent path leaves the child's
            // own name, with a null name becoming an empty string.
            var simpleSubControlName = string.IsNullOrWhiteSpace(parentControlName) ? childControlName ?? "" : parentControlName + "." + childControlName;

            // Children start expanded; the root model leaves IsExpanded at its default.
            var childControlModel = new ControlModel { CompId = this.mComponentInfoService.GetUniqueId(childControl).ToString(), ComponentName = childControlName, SimpleSubControlName = simpleSubControlName, IsExpanded = true };
            childControl.Controls.ForEach<global::RaltaRix.Adapters.IControl>(control => this.AddChildControlModel(childControlModel, control, childControlModel.SimpleSubControlName), false);

            parentControlModel.ChildControlModels.Add(childControlModel);
        }

        #endregion
    }
}
