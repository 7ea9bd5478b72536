/*
 * One typed parameter on a block: its reflected info, its type and its port. It can be retyped,
 * renamed, or given a replacement DynamicParameterInfo.
 */
using RaltaRix.DynamicMembers;
using System;
using System.Reflection;

namespace RaltaRix.Automation.Design.ConnectionBlocks
{
    public interface IParamFitting
    {
        ParameterInfo ParamInfo { get; }
        Type ParamType { get; }
        IConnectionPort Port { get; }
        /// <summary>
        /// sendChangeEvent defaults to true.
        /// </summary>
        void ChangeType(Type newType, bool sendChangeEvent=true);
        void Rename(string newName);
        void ReplaceParamInfo(DynamicParameterInfo paramInfo);
    }
}
