/*
 * Lists the variables a step can read from or write to: variables in the bound automation's
 * container, names added through AddLocalVariable, and variables under the global container.
 * Initialize binds the automation once, and GetVariables relies on it, so it must run before any
 * lookup. The local and added variables come first, sorted by name, followed by the global
 * variables, sorted separately and named by full name. A type-level global component has no
 * instance, so its variable type is found by creating one and is then cached per component type.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Torrovio.Core.ComponentServices;
using Torrovio.Controls.Variables;
using Torrovio.Recording.Models;
using RaltaRix = Torrovio.RaltaRix;

namespace Torrovio.Recording.Services
{
    [Torrovio.RaltaRix.Service(typeof(IVariableInfoService), Torrovio.RaltaRix.ServiceType.RequestedType)]
    public class VariableInfoService : IVariableInfoService
    {
        private readonly IComponentDictionaryService mComponentDictionaryService;
        private readonly IComponentInfoService mComponentInfoService;
        private readonly global::RaltaRix.Design.ISelectionControlBridge mSelectionControlBridge;

        /// <summary>
        /// Once this is set, later Initialize calls return at once and ignore their id.
        /// </summary>
        private bool mInitialized = false;
        /// <summary>
        /// The automation whose container holds the local variables; only Initialize assigns it.
        /// </summary>
        private global::RaltaRix.Automation.IAutomator mAutomation;
        /// <summary>
        /// Names added through AddLocalVariable with a null unique id. They appear in the list only
        /// while no container variable uses the same name.
        /// </summary>
        private List<VariableInfo> mKnownVariables = new List<VariableInfo>();
        /// <summary>
        /// Cache from component type to variable type, so each type-level global is instantiated at
        /// most once.
        /// </summary>
        private Dictionary<Type, Type> mVariableComponentTypes = new Dictionary<Type, Type>();

        public VariableInfoService(IComponentDictionaryService componentDictionaryService, IComponentInfoService componentInfoService, global::RaltaRix.Design.ISelectionControlBridge selectionControlBridge)
        {
            mComponentDictionaryService = componentDictionaryService;
            mComponentInfoService = componentInfoService;
            mSelectionControlBridge = selectionControlBridge;
        }

        /// <summary>
        /// The id must not be null or empty and must resolve to an automator in the component
        /// dictionary. Otherwise the call throws and the service stays uninitialized.
        /// </summary>
        public void Initialize(global::RaltaRix.Design.ComponentIdentity automationId)
        {
            if (mInitialized)
            {
                return;
            }

            if (global::RaltaRix.Design.ComponentIdentity.IsNullOrEmpty(automationId))
            {
                throw new ArgumentException(string.Format("{0} is not a valid component id", automationId));
            }

            if (!mComponentDictionaryService.TryGet(automationId, out mAutomation))
            {
                throw new ApplicationException(string.Format("Unable to get automation with Id: {0}", automationId));
            }

            mInitialized = true;
        }

        public ICollection<VariableInfo> GetVariables()
        {
            List<VariableInfo> variables = null;

            List<IBaseVariable> localVariables = GetLocalVariableComponents();
            variables = new List<VariableInfo>();
            foreach (var localVariable in localVariables)
            {
                var uniqueId = mComponentInfoService.GetUniqueId(localVariable);
                var name = mComponentInfoService.GetName(localVariable);
                variables.Add(new VariableInfo(uniqueId, name, localVariable.VariableType));
            }

            // Added names drop out as soon as a container variable with the same name exists. For
            // example, if "count" is added and a container variable later takes that name, only
            // the container entry is listed.
            var unMergedKnownVariables = new List<VariableInfo>();
            foreach (var variable in mKnownVariables)
            {
                if (!variables.Any(p => p.Name == variable.Name))
                {
                    unMergedKnownVariables.Add(variable);
                }
            }
            variables.AddRange(unMergedKnownVariables);
            variables.Sort(delegate(VariableInfo var1, VariableInfo var2) { return var1.Name.CompareTo(var2.Name); });

            // Globals are appended after the sort, so they always come after local variables.
            var globalContainer = mSelectionControlBridge.GetGlobalContainer();
            if (globalContainer != null)
            {
                IEnumerable<IComponent> globalComponents = mSelectionControlBridge.GetChildComponents(globalContainer);

                var globalVariables = new List<VariableInfo>();
                foreach (var component in globalComponents)
                {
                    // Instances that implement IBaseVariable directly are listed under their full
                    // name.
                    var instance = component as IBaseVariable;
                    if (instance != null)
                    {
                        var uniqueId = mComponentInfoService.GetUniqueId(instance);
                        var name = mComponentInfoService.GetFullName(instance);
                        variables.Add(new VariableInfo(uniqueId, name, instance.VariableType));
                    }
                    else if (mComponentInfoService.IsTypeInfo(component) && typeof(IBaseVariable).IsAssignableFrom(mComponentInfoService.GetComponentType(component)))
                    {
                        // Type-level components that implement IBaseVariable have no instance, so
                        // their variable type comes from the cache or from a new instance.
                        var uniqueId = mComponentInfoService.GetUniqueId(component);
                        var name = mComponentInfoService.GetFullName(component);
                        Type componentType = mComponentInfoService.GetComponentType(component);
                        Type variableType = null;
                        if (mVariableComponentTypes.ContainsKey(componentType))
                        {
                            variableType = mVariableComponentTypes[componentType];
                        }
                        else
                        {
                            // This needs a public parameterless constructor. A type that yields
                            // null is not cached and is skipped.
                            var localInstance = Activator.CreateInstance(componentType) as IBaseVariable;
                            if (localInstance != null)
                            {
                                variableType = localInstance.VariableType;
                                mVariableComponentTypes.Add(componentType, variableType);
                            }
                        }
                        if (variableType != null)
                        {
                            globalVariables.Add(new VariableInfo(uniqueId, name, variableType));
                        }
                    }
                }
                globalVariables.Sort(delegate(VariableInfo var1, VariableInfo var2) { return var1.Name.CompareTo(var2.Name); });
                variables.AddRange(globalVariables);
            }

            return variables;
        }

        /// <summary>
        /// The name must be unique across the whole list, globals included. A duplicate throws
        /// instead of being added twice.
        /// </summary>
        public void AddLocalVariable(string variableName, Type variableType)
        {
            if (string.IsNullOrWhiteSpace(variableName))
            {
                throw new ArgumentException("Variable name is required.");
            }
            if (variableType == null)
            {
                throw new ArgumentNullException("variableType");
            }
            if (!GetVariables().Any(p => p.Name == variableName))
            {
                mKnownVariables.Add(new VariableInfo(null, variableName, variableType));
            }
            else
            {
                throw new ArgumentException(string.Format("Variable named '{0}' already exists.", variableName));
            }
        }

        /// <summary>
        /// Because the list is ordered, a local or added variable wins over a global with the same
        /// name. An unknown name returns null.
        /// </summary>
        public VariableInfo GetVariableInfoFromName(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentException("Variable name is required.");
            }

            return GetVariables().FirstOrDefault(variable => variable.Name == name);
        }

        #region Private Functions

        /// <summary>
        /// Collects container components that implement IBaseVariable; a null container yields an
        /// empty list.
        /// </summary>
        private List<IBaseVariable> GetLocalVariableComponents()
        {
            var components = new List<IBaseVariable>();
            if (mAutomation.Container != null)
            {
                foreach (IComponent component in mAutomation.Container.Components)
                {
                    if (component is Torrovio.Controls.Variables.IBaseVariable)
                    {
                        components.Add(component as IBaseVariable);
                    }
                }
            }

            return components;
        }

        #endregion //Private Functions
    }
}
