/*
 * Keeps track of the input and output parameters of one automation component and translates
 * between parameter names and aliases. Initialize must run first: it binds the automation and its
 * designer, and every other instance method except the GetEntryPointId overload that takes an id
 * reads them. Parameter lists come from the automation's entry point when it has one. Parameters
 * added through this instance are also kept in local lists, which are merged in by name, or used
 * alone when there is no entry point. New names are checked for uniqueness by alias across both
 * inputs and outputs before they reach the designer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Torrovio.Core.ComponentServices;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using Torrovio.Recording.Models;
using Torrovio.Studio.Shared.Extensions;
using RaltaRix.Automation;
using RaltaRix.Automation.Design.Services;
using RaltaRix.Design;

namespace Torrovio.Recording.Services
{
    [Service(typeof(IParameterInfoService), ServiceType.Stateless, SupportedContainers.RecordingManager | SupportedContainers.Studio)]
    public class ParameterInfoService : IParameterInfoService
    {
        /// <summary>
        /// Resolves component ids to live components, both for Initialize and for the
        /// GetEntryPointId overload that looks up an arbitrary automation.
        /// </summary>
        private readonly IComponentDictionaryService mComponentDictionaryService;

        /// <summary>
        /// Only stores the dependencies; no automation is bound until Initialize is called.
        /// </summary>
        public ParameterInfoService(IComponentDictionaryService componentDictionaryService, INamingRulesService namingRulesService)
        {
            mComponentDictionaryService = componentDictionaryService;
            mNamingRulesService = namingRulesService;            
        }

        /// <summary>
        /// Binds once: after one successful call, later calls return at once, even with a different
        /// id. Both failure paths throw before mInitialized is set, so a failed call can be
        /// retried.
        /// </summary>
        public void Initialize(ComponentIdentity automationId)
        {
            if (mInitialized)
            {
                return;
            }

            if (ComponentIdentity.IsNullOrEmpty(automationId))
            {
                throw new ArgumentException($"{automationId} is not a valid component id");
            }

            if (!mComponentDictionaryService.TryGet(automationId, out mAutomation))
            {
                throw new ApplicationException($"Unable to get automation with Id: {automationId}");
            }

            // Site is a member of System.ComponentModel.IComponent, so the automation is cast to
            // reach the designer registered on its site.
            mAutomationDesigner = ((IComponent)mAutomation).Site.GetService<IAutomationDesigner>(true);

            // Set last so that only a fully bound service counts as initialized.
            mInitialized = true;
        }

        /// <summary>
        /// Entry-point parameters come first, then locally known parameters whose Name is not
        /// already among them. For example, entry point "a","b" and known "b","c" give a, b, c.
        /// With no entry point, the result is a copy of the known list.
        /// </summary>
        public ICollection<InputParameterInfo> GetInputParameters()
        {
            List<InputParameterInfo> info = null;
            var entryPoint = mAutomation.GetEntryPoint();
            if (entryPoint != null)
            {
                var parameters = entryPoint.GetInputParameters();
                info = parameters.Select(p => new InputParameterInfo(entryPoint.InstanceUniqueId, p.Name, p.AliasName, p.ParameterType)).ToList();
            }
            if (info == null)
            {
                // A new list is built so callers that modify the result cannot change
                // mKnownInputParameters.
                info = new List<InputParameterInfo>(mKnownInputParameters);
            }
            else
            {
                // Duplicates are only checked against the entry-point list built above, not
                // against other known parameters.
                var extras = new List<InputParameterInfo>();
                foreach (var parameter in mKnownInputParameters)
                {
                    if (!info.Any(p => p.Name == parameter.Name))
                    {
                        extras.Add(parameter);
                    }
                }
                info.AddRange(extras);
            }
            return info;
        }

        /// <summary>
        /// Same merge as GetInputParameters; the output parameters are also read from the entry
        /// point.
        /// </summary>
        public ICollection<OutputParameterInfo> GetOutputParameters()
        {
            List<OutputParameterInfo> info = null;
            var entryPoint = mAutomation.GetEntryPoint();
            if (entryPoint != null)
            {
                var parameters = entryPoint.GetOutputParameters();
                info = parameters.Select(p => new OutputParameterInfo(entryPoint.InstanceUniqueId, p.Name, p.AliasName, p.ParameterType)).ToList();
            }
            if (info == null)
            {
                info = new List<OutputParameterInfo>(mKnownOutputParameters);
            }
            else
            {
                var extras = new List<OutputParameterInfo>();
                foreach (var parameter in mKnownOutputParameters)
                {
                    if (!info.Any(p => p.Name == parameter.Name))
                    {
                        extras.Add(parameter);
                    }
                }
                info.AddRange(extras);
            }
            return info;
        }

        /// <summary>
        /// Checks run in this order: blank name, null type, naming rules, then uniqueness across
        /// inputs and outputs. Any failure throws before anything is added.
        /// </summary>
        public void AddInputParameter(string parameterName, Type parameterType)
        {
            if (string.IsNullOrWhiteSpace(parameterName))
            {
                throw new ArgumentException("Invalid parameter name", nameof(parameterName));
            }
            if (parameterType == null)
            {
                throw new ArgumentNullException(nameof(parameterType));
            }
            if (!mNamingRulesService.IsValidName(parameterName))
            {
                throw new ApplicationException("Invalid characters in name");
            }
            // But first make sure the parameter name is unique for automation
            ValidateNewParamNameIsUnique(parameterName);

            var entryPoint = mAutomation.GetEntryPoint();
            if (entryPoint != null)
            {
                // The designer is updated only when an entry point exists; otherwise the parameter
                // lives only in the local list.
                mAutomationDesigner.AddInputParam(parameterName, parameterType);
            }
            // Recorded even when the designer took it, with a null id and the name used as its
            // alias. The merge in GetInputParameters then drops it by name once the entry point
            // reports it.
            mKnownInputParameters.Add(new InputParameterInfo(null, parameterName, parameterName, parameterType));
        }

        /// <summary>
        /// Same flow as AddInputParameter, but it does not consult the naming rules, and it adds to
        /// the designer only when an exit point exists.
        /// </summary>
        public void AddOutputParameter(string parameterName, Type parameterType)
        {
            if (string.IsNullOrWhiteSpace(parameterName))
            {
                throw new ArgumentException("Invalid parameter name", nameof(parameterName));
            }
            if (parameterType == null)
            {
                throw new ArgumentNullException(nameof(parameterType));
            }
            // But first make sure the parameter name is unique for automation
            ValidateNewParamNameIsUnique(parameterName);

            var exitPoint = mAutomation.GetExitPoints().FirstOrDefault();
            if (exitPoint != null)
            {
                mAutomationDesigner.AddOutputParam(parameterName, parameterType);
            }
            mKnownOutputParameters.Add(new OutputParameterInfo(null, parameterName, parameterName, parameterType));
        }

        /// <summary>
        /// Returns null for a blank alias. When an entry point exists, its answer is final, even if
        /// it is null. Only without one are locally known parameters searched, where alias and name
        /// are equal.
        /// </summary>
        public string GetEntryPointParameterNameFromAlias(string alias)
        {
            if (string.IsNullOrWhiteSpace(alias))
            {
                return null;
            }

            var entryPoint = mAutomation.GetEntryPoint();
            if (entryPoint != null)
            {
                var parameters = entryPoint.GetInputParameters();
                return parameters.Where(info => info.AliasName == alias).Select(param => (param as global::RaltaRix.DynamicMembers.DynamicParameterInfo).Name).FirstOrDefault();
            }
            if (mKnownInputParameters.Any(p => p.Alias == alias))
            {
                return alias;
            }
            return null;
        }

        /// <summary>
        /// Entry-point output parameters are consulted only when an exit point id exists too. If
        /// they give no match, the known outputs are tried, so "x" added locally maps to "x".
        /// </summary>
        public string GetExitPointParameterNameFromAlias(string alias)
        {
            if (string.IsNullOrWhiteSpace(alias))
            {
                return null;
            }
            string parameterName = null;

            var idExitPoint = GetExitPointId();
            var entryPoint = mAutomation.GetEntryPoint();
            if (!ComponentIdentity.IsNullOrEmpty(idExitPoint) && entryPoint != null)
            {
                var parameters = entryPoint.GetOutputParameters();
                parameterName = parameters.Where(info => info.AliasName == alias).Select(param => (param as global::RaltaRix.DynamicMembers.DynamicParameterInfo).Name).FirstOrDefault();
            }
            if (parameterName == null && mKnownOutputParameters.Any(p => p.Alias == alias))
            {
                parameterName = alias;
            }
            return parameterName;
        }

        /// <summary>
        /// The reverse of GetEntryPointParameterNameFromAlias, with the same rule that an existing
        /// entry point's answer is final.
        /// </summary>
        public string GetEntryPointParameterAliasFromName(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return null;
            }

            var entryPoint = mAutomation.GetEntryPoint();
            if (entryPoint != null)
            {
                var parameters = entryPoint.GetInputParameters();
                return parameters.Where(info => info.Name == name).Select(param => (param as global::RaltaRix.DynamicMembers.DynamicParameterInfo).AliasName).FirstOrDefault();
            }
            if (mKnownInputParameters.Any(p => p.Name == name))
            {
                return name;
            }
            return null;
        }

        /// <summary>
        /// Like GetExitPointParameterNameFromAlias, but when the exit point and entry point both
        /// exist, their answer is returned without falling back to the known list.
        /// </summary>
        public string GetExitPointParameterAliasFromName(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return null;
            }

            var idExitPoint = GetExitPointId();
            var entryPoint = mAutomation.GetEntryPoint();
            if (!ComponentIdentity.IsNullOrEmpty(idExitPoint) && entryPoint != null)
            {
                var parameters = entryPoint.GetOutputParameters();
                return parameters.Where(info => info.Name == name).Select(param => (param as global::RaltaRix.DynamicMembers.DynamicParameterInfo).AliasName).FirstOrDefault();
            }
            if (mKnownOutputParameters.Any(p=>p.Name == name))
            {
                return name;
            }
            return null;
        }

        /// <summary>
        /// Returns ComponentIdentity.Empty rather than null when there is no entry point, so
        /// callers test with IsNullOrEmpty.
        /// </summary>
        public ComponentIdentity GetEntryPointId()
        {
            var entryPoint = mAutomation.GetEntryPoint();
            if (entryPoint != null)
            {
                return entryPoint.InstanceUniqueId;
            }
            return ComponentIdentity.Empty;
        }

        /// <summary>
        /// Only the first exit point reported by the automation is considered.
        /// </summary>
        public ComponentIdentity GetExitPointId()
        {
            var exitPoint = mAutomation.GetExitPoints().FirstOrDefault();
            if (exitPoint != null)
            {
                return exitPoint.InstanceUniqueId;
            }
            return ComponentIdentity.Empty;
        }

        /// <summary>
        /// Looks up any automation by id and does not use or need the bound one. It throws if the
        /// id is empty, cannot be resolved, or belongs to a component that is not an IAutomator.
        /// </summary>
        public ComponentIdentity GetEntryPointId(ComponentIdentity automationId)
        {
            if (ComponentIdentity.IsNullOrEmpty(automationId))
            {
                throw new ArgumentException($"{automationId} is not a valid component id");
            }

            if (!mComponentDictionaryService.TryGet<IComponent>(automationId, out var component))
            {
                throw new ApplicationException($"Unable to get automation with Id: {automationId}");
            }

            if (!(component is IAutomator automation))
            {
                throw new ApplicationException($"Component with Id: '{automationId}' is not an Automation.");
            }

            var entryPoint = automation.GetEntryPoint();
            if (entryPoint != null)
            {
                return entryPoint.InstanceUniqueId;
            }
            return ComponentIdentity.Empty;
        }

        /// <summary>
        /// Resolves the name through GetEntryPointParameterNameFromAlias, then the type from the
        /// same source that answered. It throws InvalidOperationException if either is missing. The
        /// entry point id in the result is Empty when no entry point exists.
        /// </summary>
        public InputParameterInfo GetEntryPointParameterInfoFromAlias(string alias)
        {
            if (string.IsNullOrWhiteSpace(alias))
            {
                throw new ArgumentException("Input parameter name is required");
            }

            var entryPointId = GetEntryPointId();
            var parameterName = GetEntryPointParameterNameFromAlias(alias);
            Type parameterType = null;

            var entryPoint = mAutomation.GetEntryPoint();
            if (entryPoint != null)
            {
                var parameters = entryPoint.GetInputParameters();
                parameterType = parameters.Where(info => info.Name == parameterName).Select(param => (param as global::RaltaRix.DynamicMembers.DynamicParameterInfo).ParameterType).FirstOrDefault();
            }
            else
            {
                // Without an entry point the name equals the alias, so this finds the parameter
                // added through AddInputParameter.
                parameterType = mKnownInputParameters.FirstOrDefault(p => p.Name == parameterName)?.Type;
            }
            if (string.IsNullOrWhiteSpace(parameterName) || parameterType == null)
            {
                throw new InvalidOperationException("parameter with alias " + alias + " not found");
            }
            return new InputParameterInfo(entryPointId, parameterName, alias, parameterType);
        }

        /// <summary>
        /// Builds the output counterpart. Unlike the input version, it also falls back to the known
        /// outputs when the entry point gives no type.
        /// </summary>
        public OutputParameterInfo GetExitPointParameterInfoFromAlias(string alias)
        {
            if (string.IsNullOrWhiteSpace(alias))
            {
                throw new ArgumentException("Output parameter name is required");
            }

            var exitPointId = GetExitPointId();
            var parameterName = GetExitPointParameterNameFromAlias(alias);
            Type parameterType = null;

            var entryPoint = mAutomation.GetEntryPoint();
            if (!ComponentIdentity.IsNullOrEmpty(exitPointId) && entryPoint != null)
            {
                var parameters = entryPoint.GetOutputParameters();
                parameterType = parameters.Where(info => info.Name == parameterName).Select(param => (param as global::RaltaRix.DynamicMembers.DynamicParameterInfo).ParameterType).FirstOrDefault();
            }
            if (parameterType == null)
            {
                parameterType = mKnownOutputParameters.FirstOrDefault(p => p.Name == parameterName)?.Type;
            }
            if (string.IsNullOrWhiteSpace(parameterName) || parameterType == null)
            {
                throw new InvalidOperationException("parameter with alias " + alias + " not found");
            }
            return new OutputParameterInfo(exitPointId, parameterName, alias, parameterType);
        }

        #region Implementation

        /// <summary>
        /// If value is already taken throw an exception
        /// </summary>
        /// <param name="parameterName"></param>
        private void ValidateNewParamNameIsUnique(string parameterName)
        {
            // Compares against Alias in the merged lists of both directions. For example, adding
            // input "x" fails if an output already has alias "x". Locally known parameters count
            // as well, since their alias equals their name.
            if (GetInputParameters().Any(p => p.Alias == parameterName) ||
                GetOutputParameters().Any(p => p.Alias == parameterName))
            {
                throw new ArgumentException("A parameter named '" + parameterName + "' already exists.  Choose a new name.");
            }
        }

        #endregion

        /// <summary>
        /// Guards Initialize so it binds only once.
        /// </summary>
        private bool                     mInitialized = false;
        private IAutomator               mAutomation = null;
        private IAutomationDesigner      mAutomationDesigner = null;
        /// <summary>
        /// Parameters added through this instance. They are kept for its lifetime and merged into
        /// every query, even after the designer has them.
        /// </summary>
        private List<InputParameterInfo> mKnownInputParameters = new List<InputParameterInfo>();
        private List<OutputParameterInfo> mKnownOutputParameters = new List<OutputParameterInfo>();
        /// <summary>
        /// Assigned in the constructor and used only to check input parameter names.
        /// </summary>
        private INamingRulesService      mNamingRulesService = null;
    }
}
