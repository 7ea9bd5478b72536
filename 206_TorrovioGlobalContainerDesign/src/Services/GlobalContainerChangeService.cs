/*
 * Creates components in the designer host it was initialized with and tags each non-null result
 * with global scope through ExtendedProperty. Initialize must run before either CreateComponent
 * overload, because both use the stored host. The toolbox overload also copies any
 * RequiredReferences string array from the toolbox item's properties into the design component's
 * assembly references.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Linq;
using System.Reflection;
using RaltaRix.Design;
using Torrovio.RaltaRix;
using Torrovio.Studio.Shared.Extensions;
using ServiceType = Torrovio.RaltaRix.ServiceType;

#pragma warning disable CA1505 // Avoid unmaintainable code

namespace Torrovio.GlobalContainer.Design.Services
{
    /// <inheritdoc />
    [Service(typeof (GlobalContainerChangeService), ServiceType.Transient, Torrovio.RaltaRix.SupportedContainers.Popup)]
    public class GlobalContainerChangeService : Torrovio.Design.Services.IGlobalContainerChangeService
    {
        /// <inheritdoc />
        public void Initialize(IDesignerHost host)
        {
            if (host == null)
            {
                throw new ArgumentNullException(nameof(host));
            }

            this.mDesignerHost = host;
        }

        /// <inheritdoc />
        public virtual IComponent CreateComponent(ToolboxItem toolboxItem)
        {
            if (toolboxItem == null)
            {
                throw new ArgumentNullException(nameof(toolboxItem));
            }

            // Only the first component the toolbox item creates is tagged and returned; any
            // further components it creates are left untagged, and FirstOrDefault gives null when
            // it creates none, which skips the tag.
            IComponent component = toolboxItem.CreateComponents(this.mDesignerHost).FirstOrDefault<IComponent>();
            if (component != null)
            {
                ExtendedProperty.SetValue(component, ExtendedProperty.Scope, ConnectableScope.Global);
            }

            if (toolboxItem.Properties.Contains("RequiredReferences"))
            {
                // References are added even when no component was created, and a
                // RequiredReferences value that is not a string array is ignored.
                if (toolboxItem.Properties["RequiredReferences"] is string[] requiredReferences)
                {
                    var designComponent = this.mDesignerHost.GetService<IDesignComponent>(true);
                    foreach (string requiredReference in requiredReferences)
                    {
                        var assemblyName = new AssemblyName(requiredReference);
                        // Each string is parsed into an AssemblyName and added only when the
                        // collection does not already report containing it.
                        if (!designComponent.AssemblyReferences.Contains(assemblyName))
                        {
                            designComponent.AssemblyReferences.Add(assemblyName);
                        }
                    }
                }
            }

            return component;
        }

        /// <inheritdoc />
        public IComponent CreateComponent(Type type, string name)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            // A whitespace-only name is rejected with ArgumentNullException, just as a null or
            // empty one is.
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentNullException(nameof(name));
            }

            IComponent component = this.mDesignerHost.CreateComponent(type, name);
            if (component != null)
            {
                ExtendedProperty.SetValue(component, ExtendedProperty.Scope, ConnectableScope.Global);
            }

            return component;
        }

        /// <summary>
        /// Assigned only by Initialize and null until that call.
        /// </summary>
        private IDesignerHost mDesignerHost;
    }
}
