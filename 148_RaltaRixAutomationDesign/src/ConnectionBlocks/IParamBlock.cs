/*
 * A data block whose parameter fittings can be listed, added by name and type, and removed one at
 * a time.
 */
using RaltaRix.DynamicMembers;
using System;
using System.Collections.Generic;

namespace RaltaRix.Automation.Design.ConnectionBlocks
{
    public interface IParamBlock : IDataBlock
    {
        IEnumerable<IParamFitting> GetFittings();
        void AddParameter(string paramName, System.Type paramType);
        void RemoveFitting(IParamFitting fitting);
    }
}
