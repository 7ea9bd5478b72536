/*
 * Carries out a designer's Select All and Delete commands. Each command is offered first to the
 * root designer's custom invoker, and the built-in handling runs only when that invoker does not
 * handle it. Delete takes the selected components that are not design components and stops at the
 * first one that may not be deleted. It then collects the automations that use them and whether
 * any have children, and asks the user to confirm. It may also save a dirty environments designer.
 * Finally it destroys each component and its descendants inside one designer transaction. All
 * services are fetched once from the host when the invoker is built.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using Torrovio.Studio.Shared;
using RaltaRix.Design;
using System.ComponentModel;
using Torrovio.Core.ComponentServices;
using Torrovio.Shared;
using Torrovio.RaltaRix.Design;
using System.Linq;
using System.IO;
using System.Text;
using Torrovio.Studio.Shared.Extensions;

namespace Torrovio.Design.Services
{
    /// <summary>
    /// Invokes Designer-specific commands, mainly delete and selection based
    /// </summary>
    public partial class DesignerHostCommandInvoker : ICommandInvoker, IDeleteCommandInvoker
    {
        private readonly IDesignerHost mDesignerHost;

        private readonly ISelectionService mSelectionService;

        private readonly IComponentInfoService mCompInfoService;

        private readonly IMessageService mMessageService;

        /// <summary>
        /// Null when the root designer does not implement ICustomCommandInvoker; every command then
        /// goes to the built-in handling.
        /// </summary>
        private readonly ICustomCommandInvoker mCustomCommandInvoker;

        private readonly IHierarchyHelperService mHierarchyHelperService;

        private readonly IUsageHelperService mUsageHelperService;

        private readonly IDesignerIndexService mDesignerIndexService;

        private readonly IEnvironmentOverrideService mEnvironmentOverrideService;

        private readonly IScopedMemberNameLoaderService mScopedMemberNameLoader;

        /// <summary>
        /// Construct the invoker.
        /// </summary>
        /// <param name="designerHost">
        /// The designer host containing the root designer.
        /// Must not be null.
        /// </param>
        public DesignerHostCommandInvoker(IDesignerHost designerHost)
        {
            // The host is required. The services it provides are looked up here once and reused
            // for every command.
            mDesignerHost = designerHost ?? throw new ArgumentNullException(nameof(designerHost));

            mSelectionService = designerHost.GetService<ISelectionService>(true);
            mCompInfoService = designerHost.GetService<IComponentInfoService>(true);
            mMessageService = designerHost.GetService<IMessageService>(true);
            mHierarchyHelperService = designerHost.GetService<IHierarchyHelperService>(true);
            mUsageHelperService = designerHost.GetService<IUsageHelperService>(true);
            mEnvironmentOverrideService = designerHost.GetService<IEnvironmentOverrideService>(true);
            mDesignerIndexService = designerHost.GetService<IDesignerIndexService>(true);
            mScopedMemberNameLoader = designerHost.GetService<IScopedMemberNameLoaderService>(true);

            // A root component is required, because the custom invoker is taken from the root's
            // designer and the delete check compares against the root's unique id.
            if (designerHost.RootComponent == null)
            {
                throw new ApplicationException("designerHost does not have a RootComponent" );
            }

            mCustomCommandInvoker = designerHost.GetDesigner(designerHost.RootComponent) as ICustomCommandInvoker;
        }

        #region ICommandInvoker Members

        /// <summary>
        /// Check whether or not the specified command is supported
        /// </summary>
        /// <param name="command">The command to check</param>
        /// <returns>True if the command is supported</returns>
        public bool IsCommandSupported(Studio.Shared.CommandType command)
        {
            // With a custom invoker present, a command that has no custom mapping is reported as
            // unsupported. A mapped command that the invoker handles is decided by the invoker;
            // otherwise the switch below decides.
            if (mCustomCommandInvoker != null)
            {
                CustomCommandType customCommand;
                if (!GetCustomCommand(command, out customCommand))
                {
                    return false;
                }
                else if (mCustomCommandInvoker.HandlesCommand(customCommand))
                {
                    return mCustomCommandInvoker.IsCommandSupported(customCommand);
                }
            }

            switch (command)
            {
                case Studio.Shared.CommandType.SelectAll:
                    // IsSelectAllSupported always returns false, so SelectAll is never reported as
                    // supported by the built-in handling.
                    return IsSelectAllSupported();
                case Studio.Shared.CommandType.Delete:
                    return IsDeleteSupported();
                default:
                    return false;
            }
        }

        /// <summary>
        /// Invoke the specified command
        /// </summary>
        /// <param name="command">The command to invoke</param>
        public void InvokeCommand(Studio.Shared.CommandType command)
        {
            // Routing matches IsCommandSupported. With a custom invoker present, an unmapped
            // command returns silently; without one, it reaches the default case and throws.
            if (mCustomCommandInvoker != null)
            {
                CustomCommandType customCommand;
                if (!GetCustomCommand(command, out customCommand))
                {
                    return;
                }
                else if (mCustomCommandInvoker.HandlesCommand(customCommand))
                {
                    mCustomCommandInvoker.InvokeCommand(customCommand);
                    return;
                }
            }

            switch (command)
            {
                case Studio.Shared.CommandType.SelectAll:
                    InvokeSelectAll();
                    break;
                case Studio.Shared.CommandType.Delete:
                    InvokeDelete();
                    break;
                default:
                    throw new ApplicationException(
                        $"Unexpected command type: {command}");
            }
        }

        #endregion

        #region IDeleteCommandInvoker Members

        /// <summary>
        /// Checks whether or not the delete command is supported
        /// </summary>
        /// <returns>True if the command is supported</returns>
        bool IDeleteCommandInvoker.CanInvokeDelete()
        {
            // Goes through the same routing as every other command, so the custom invoker gets
            // first say on Delete.
            return IsCommandSupported(Studio.Shared.CommandType.Delete);
        }

        /// <summary>
        /// Executes the delete command
        /// </summary>
        void IDeleteCommandInvoker.InvokeDelete()
        {
            this.InvokeCommand(Studio.Shared.CommandType.Delete);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Maps generic command types to Designer-specific command types
        /// </summary>
        /// <param name="command">
        /// The generic command type to map
        /// </param>
        /// <param name="commandType">
        /// The mapped command type
        /// </param>
        /// <returns>
        /// A value that indicates whether a mapping existed
        /// </returns>
        private bool GetCustomCommand(CommandType command, out CustomCommandType commandType)
        {
            switch (command)
            {
                case Studio.Shared.CommandType.SelectAll:
                    commandType = CustomCommandType.SelectAll;
                    return true;
                case Studio.Shared.CommandType.Delete:
                    commandType = CustomCommandType.Delete;
                    return true;
                default:
                    // Callers ignore the out value when false is returned; it is assigned only
                    // because an out parameter must be set.
                    commandType = CustomCommandType.SelectAll;
                    return false;
            }
        }

        /// <summary>
        /// Checks whether or not the delete command is supported
        /// </summary>
        /// <returns>True if the command is supported</returns>
        private bool IsDeleteSupported()
        {
            // Check for some selected components
            IEnumerable<IComponent> componentToDelete = GetCompsToDelete();
            // Delete is supported only when at least one deletable component is selected and every
            // one of them has the root's unique id as its ParentId. For example, with root id R, a
            // selection whose parents are R and Q gives false.
            if (componentToDelete.Any())
            {
                ComponentIdentity designCompId = mCompInfoService.GetUniqueId(mDesignerHost.RootComponent);

                // Double-check that all selected components are in the visual hierarchy of the design component
                return !componentToDelete.Any(c => mCompInfoService.GetUniqueId(c).ParentId != designCompId);
            }

            return false;
        }

        /// <summary>
        /// Checks whether or not the SelectAll command is supported
        /// </summary>
        /// <returns>True if the command is supported</returns>
        private bool IsSelectAllSupported()
        {
            // Always false, whatever is selected.
            return false;
        }

        /// <summary>
        /// Perform the Select All command: selects every component of the designer but its root
        /// </summary>
        private void InvokeSelectAll()
        {
            // Every component in the host's container except the root, replacing the current
            // selection.
            var components = mDesignerHost.Container.Components.Cast<IComponent>()
                .Where(comp => comp != mDesignerHost.RootComponent).ToList();
            mSelectionService.SetSelectedComponents(components, SelectionTypes.Replace);
        }

        /// <summary>
        /// Perform the Delete command
        /// </summary>
        private void InvokeDelete()
        {
            // The first list collects the automation names reported by the usage check. The second
            // collects the components that have children; only whether it is empty matters for the
            // message.
            List<string> automationDeleteMessage = new List<string>();
            List<string> controlDeleteMessage = new List<string>();

            // Copied into a list once, so the checks and the destruction below work on the same
            // set even if the selection changes.
            List<IComponent> compsToDelete = GetCompsToDelete().ToList();
            bool hasEnvOverrides = false;

            foreach (IComponent comp in compsToDelete)
            {
                string message;
                // If any one component may not be deleted, its message is shown as an error and
                // the whole delete stops before anything is confirmed or destroyed.
                if (!mScopedMemberNameLoader.CanDeleteComponent(comp, out message))
                {
                    mMessageService.ShowError(message);
                    return;
                }

                string usageMessage;
                if (mUsageHelperService.IsComponentUsed(comp, out usageMessage))
                {
                    // A usage message may cover several lines. It is split on newlines, blank
                    // entries are dropped and each is trimmed, so the Distinct below can remove
                    // names repeated across components.
                    automationDeleteMessage.AddRange(usageMessage.Split(new[] { Environment.NewLine }, 
                        StringSplitOptions.RemoveEmptyEntries).Select(a => a.Trim()));
                }

                // Check if the component has children and warn user
                if (mHierarchyHelperService.GetChildren(comp).Any())
                {
                    controlDeleteMessage.Add(comp.ToString());
                }
            }

            string deleteMessage = string.Empty;
            if (automationDeleteMessage.Any())
            {
                // The automation warning is added only when some component is used, and the
                // confirmation question is appended after it.
                deleteMessage = "Deleting the selected components may break the following automation(s)."
                    + Environment.NewLine + Environment.NewLine
                    + string.Join(Environment.NewLine, automationDeleteMessage.Distinct())
                    + Environment.NewLine + Environment.NewLine;
            }

            if (controlDeleteMessage.Any())
            {
                deleteMessage += "Are you sure you want to delete the selected control(s) and all of its children?";
            }
            else
            {
                deleteMessage += "Are you sure you want to delete the selected control(s)?";
            }

            // If the user declines, nothing is saved or destroyed.
            if (!mMessageService.ShowMessageConfirmation(deleteMessage))
            {
                return;
            }

            if (!hasEnvOverrides)
            {
                // Any one component with an environment override is enough.
                hasEnvOverrides = compsToDelete.Any(comp => mEnvironmentOverrideService.HasOverride(comp));
            }

            string environmentId = mEnvironmentOverrideService.GetEnvironmentsId();
            // Counts as dirty only when an environments designer id exists, is not blank, and the
            // index reports unsaved changes for it.
            bool isEnvironmentsDesignerDirty = !string.IsNullOrWhiteSpace(environmentId) && mDesignerIndexService.IsDesignerDirty(environmentId);

            // if there are overrides saved and there are unsaved changes, the environment designer should be saved
            if (hasEnvOverrides && isEnvironmentsDesignerDirty)
            {
                // The designer is shown by its file name without extension.
                string environmentName = Path.GetFileNameWithoutExtension(mDesignerIndexService.GetDesigner(environmentId).Path);

                string message = new StringBuilder("There are unsaved changes in the following designer:" + Environment.NewLine + Environment.NewLine)
                    .Append(environmentName
                    + Environment.NewLine + Environment.NewLine
                    + "Deleting the selected component(s) will cause the designer to be saved.")
                    .Append(Environment.NewLine + Environment.NewLine
                    + "Do you wish to continue?").ToString();

                if (!mMessageService.ShowMessageConfirmation(message))
                {
                    return;
                }

                // The environments designer is saved before any component is destroyed, and only
                // after the user agreed in the second confirmation.
                mDesignerIndexService.SaveDesigner(environmentId);
            }

            // All destruction happens in one designer transaction. If destroying any component
            // throws, the transaction is cancelled and the exception rethrown.
            using (DesignerTransaction transaction = mDesignerHost.CreateTransaction())
            {
                try
                {
                    foreach (IComponent comp in compsToDelete)
                    {
                        DestroyComponentAndChildren(comp);
                    }
                }
                catch
                {
                    transaction.Cancel();
                    throw;
                }
                finally
                {
                    transaction.Commit();
                }
            }
        }

        /// <summary>
        /// Works depth-first: children are destroyed before their parent. Then every IComponent in
        /// the parent's non-hierarchy control lists is destroyed and each list cleared. The
        /// parent's hierarchy list is looked up before the component is destroyed, and the
        /// component is removed from that list afterwards. A component without a parent is only
        /// destroyed.
        /// </summary>
        private void DestroyComponentAndChildren(IComponent comp)
        {
            foreach (IComponent child in mHierarchyHelperService.GetChildren(comp))
            {
                DestroyComponentAndChildren(child);
            }

            foreach (System.Collections.IList list in mHierarchyHelperService.GetNonHierarchyControlLists(comp))
            {
                foreach (object o in list)
                {
                    // Entries that are not components are skipped here, but the Clear below
                    // removes them too.
                    IComponent nonHierarchyComp = o as IComponent;
                    if (nonHierarchyComp != null)
                    {
                        mDesignerHost.DestroyComponent(nonHierarchyComp);
                    }
                }

                list.Clear();
            }

            System.Collections.IList collectionContainingComp = null;
            IComponent parent = mHierarchyHelperService.GetParent(comp);
            if (parent != null)
            {
                System.Collections.IList parentCollection = mHierarchyHelperService.GetHierarchyControlList(parent);
                collectionContainingComp = parentCollection;
            }

            mDesignerHost.DestroyComponent(comp);

            if (collectionContainingComp != null)
            {
                collectionContainingComp.Remove(comp);
            }
        }

        /// <summary>
        /// Gets the controls to be deleted
        /// </summary>
        /// <returns>The controls to delete</returns>
        private IEnumerable<IComponent> GetCompsToDelete()
        {
            // A null selection gives an empty sequence. The result is lazy, so each enumeration
            // reads the selection again; Cast throws if a selected object is not an IComponent.
            System.Collections.ICollection selectedComponents = mSelectionService.GetSelectedComponents();

            if (selectedComponents == null)
            {
                return Enumerable.Empty<IComponent>();
            }

            // Only non-designer components are deletable
            return selectedComponents.Cast<IComponent>().Where(c => !(c is global::RaltaRix.Design.IDesignComponent));
        }

        #endregion
    }
}
