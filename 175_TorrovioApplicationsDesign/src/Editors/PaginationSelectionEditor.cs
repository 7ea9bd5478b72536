/*
 * Opens a drop-down in the property grid for choosing a component. The choices are the scoped
 * automations of the edited adapter that match one of its bool-returning methods. EditValue
 * collects the needed designer services, resolves the design component behind the edited instance,
 * and asks FetchPaginationAutomations for the candidate children. It then hands them to an
 * ImplementsInterfaceSelectionControl filtered on ICredentialButton and returns whatever the user
 * picks. The value is returned unchanged when the provider or any service is missing.
 */
using System.Diagnostics.CodeAnalysis;
using System.Drawing.Design;
using RaltaRix.ApplicationFramework.AssistedSignOn;
using RaltaRix.Controls.Design;
using RaltaRix.Design;
using RaltaRix.Utils;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;
using Torrovio.Studio.Shared.Extensions;
using System.ComponentModel;
using System.Reflection;
using Torrovio.Core.ComponentServices;
using RaltaRix.Reflection;
using System.Windows.Forms.Design;

namespace Torrovio.Applications.Design.Editors
{
    /// <summary>
    /// UI Type Editor for Pagination
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class PaginationSelectionEditor : UITypeEditor
    {
        /// <summary>
        /// Provide GetEditStyle function
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            // DropDown makes the grid host the selection control in a drop-down rather than a
            // modal dialog.
            return UITypeEditorEditStyle.DropDown;
        }

        /// <summary>
        /// Provide EditValue function
        /// </summary>
        /// <param name="context"></param>
        /// <param name="provider"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            if(provider is null)
            {
                return value;
            }
            IWindowsFormsEditorService edSvc = provider.GetService<IWindowsFormsEditorService>(true);
            IScopedAutomationHelper scopedAutomationHelper = provider.GetService<IScopedAutomationHelper>(true);
            IComponentInfoService compInfoService = provider.GetService<IComponentInfoService>(true);
            IComponentDictionaryService compDictionaryService = provider.GetService<IComponentDictionaryService>(true);
            IMemberService memberService = provider.GetService<IMemberService>(true);
            // If any service is unavailable, the original value is returned so the property is
            // left untouched.
            if(edSvc is null || scopedAutomationHelper is null || compInfoService is null || compDictionaryService is null || memberService is null)
            {
                return value;
            }
            IComponent component = context.Instance as IComponent;
            if (component == null)
            {
                // Non-component instances cannot be mapped to a design component, so they are
                // rejected outright.
                throw new ApplicationException("PaginationSelectionEditor must be used with an IComponent.");
            }
            
            IDesignComponent designComponent = HierarchyHelper.GetDesignComponentForInstance((IComponent)component);
            IEnumerable<IComponent> childComponents = FetchPaginationAutomations(scopedAutomationHelper, compInfoService, compDictionaryService, memberService, designComponent);
            // The candidate children and the current value are passed in together, and the control
            // is sized to 300 by 300 pixels.
            ImplementsInterfaceSelectionControl sourceSelectionControl = new ImplementsInterfaceSelectionControl(typeof(ICredentialButton), null, edSvc, designComponent, provider, childComponents, value)
            {
                Width = 300,
                Height = 300
            };
            edSvc.DropDownControl(sourceSelectionControl);
            // DropDownControl blocks until the drop-down closes, so the selection is read only
            // after the user has finished.
            return sourceSelectionControl.SelectedComponent;
        }

        /// <summary>
        /// Builds the candidate list, which is empty unless the design component is an adapter.
        /// </summary>
        private IEnumerable<IComponent> FetchPaginationAutomations(IScopedAutomationHelper scopedAutomationHelper, IComponentInfoService compInfoService, IComponentDictionaryService compDictionaryService, IMemberService memberService, IDesignComponent designComponent)
        {
            IList<IComponent> components = new List<IComponent>();
            if (compInfoService.GetDesignComponentKind(designComponent.Id) == DesignComponentKind.Adapter)
            {
                // Keeps methods that return bool and have no parameter flagged IsIn; only their
                // names are used afterwards.
                IEnumerable<MethodInfo> matchingMethods = memberService.GetMethods(designComponent, MemberFlags.None)
                                                        .Where(m => m.ReturnType == typeof(bool) && !m.GetParameters().Any(p => p.IsIn));
                IEnumerable<string> scopedAutomationNames = matchingMethods.Select(m => m.Name);

                // Scoped automation ids are wrapped as ComponentIdentity and kept only when their
                // component name equals one of those method names. For example, an automation is
                // kept only if a bool method with the same name exists.
                IEnumerable<ComponentIdentity> scopedAutomationIds = scopedAutomationHelper.GetScopedAutomationIds((IComponent)designComponent, true)
                                             .Select(id => new ComponentIdentity(id))
                                             .Where(id => scopedAutomationNames.Contains(compInfoService.GetName(id)));

                foreach (ComponentIdentity id in scopedAutomationIds)
                {
                    // Each surviving id is resolved to its design component and cast to IComponent
                    // for the selection control.
                    IDesignComponent childComponent = compDictionaryService.GetDesignComponent(id, true);
                    components.Add((IComponent)childComponent);
                }
            }

            return components;
        }
    }
}
