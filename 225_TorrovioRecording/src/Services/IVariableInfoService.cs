/*
 * Contract for an automation's variables: Initialize takes the automation id, and variables can
 * then be listed, added locally or found by name.
 */
using Torrovio.Recording.Models;
using RaltaRix.Design;
using System;
using System.Collections.Generic;

namespace Torrovio.Recording.Services
{
    public interface IVariableInfoService
    {
        void Initialize(ComponentIdentity automationId);
        ICollection<VariableInfo> GetVariables();

        void AddLocalVariable(string variableName, Type variableType);

        VariableInfo GetVariableInfoFromName(string name);
    }
}
