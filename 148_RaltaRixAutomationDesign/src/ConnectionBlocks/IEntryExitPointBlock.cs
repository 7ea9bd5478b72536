/*
 * Shared base for entry and exit point blocks: a parameter host, plus AddParam, which creates a
 * named, typed parameter and returns its fitting.
 */
using RaltaRix.DynamicMembers;
using System;

namespace RaltaRix.Automation.Design.ConnectionBlocks
{
    public interface IEntryExitPointBlock : IParamBlock, IDataBlock, IConnectionBlock
    {
        IParamHost EntryPointParams { get; }        
        IParamFitting AddParam(string paramName, System.Type paramType);        
    }
}
