/*
 * Contract for reading and adding an automation's input and output parameters, which belong to its
 * entry and exit points. Initialize takes the automation id. Most other members take none, while
 * one GetEntryPointId overload takes an automation id directly.
 */
using Torrovio.Recording.Models;
using RaltaRix.Design;
using System;
using System.Collections.Generic;

namespace Torrovio.Recording.Services
{
    public interface IParameterInfoService
    {
        void Initialize(ComponentIdentity automationId);

        ICollection<InputParameterInfo> GetInputParameters();

        ICollection<OutputParameterInfo> GetOutputParameters();

        void AddInputParameter(string parameterName, Type parameterType);

        void AddOutputParameter(string parameterName, Type parameterType);

        /// <summary>
        /// Name and alias lookups convert in both directions, kept separate for entry point (input)
        /// and exit point (output) parameters.
        /// </summary>
        string GetEntryPointParameterNameFromAlias(string alias);

        string GetExitPointParameterNameFromAlias(string alias);

        string GetEntryPointParameterAliasFromName(string name);

        string GetExitPointParameterAliasFromName(string name);

        ComponentIdentity GetEntryPointId();

        ComponentIdentity GetExitPointId();

        ComponentIdentity GetEntryPointId(ComponentIdentity automationId);

        InputParameterInfo GetEntryPointParameterInfoFromAlias(string alias);

        OutputParameterInfo GetExitPointParameterInfoFromAlias(string alias);
    }
}
