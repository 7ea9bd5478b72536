using System;
using System.Collections.Generic;
using Torrovio.RaltaRix.Query;

namespace Torrovio.Design.CompareOperators
{
    /// <summary>Provides a list of all supported comparison operators.</summary>
    public interface ICompareOperatorProvider
    {
        /// <summary>Gets compare operators that support a particular type</summary>
        /// <param name="type">The requested type.</param>
        /// <returns>An ordered enumerable of ICompareOperators</returns>
        IEnumerable<ICompareOperator> GetOperators(Type type);

        /// <summary>Gets the specified operator by id</summary>
        /// <param name="operatorId">The operator's id to look for.</param>
        /// <returns>The operator with the specified id, null if not found if found</returns>
        ICompareOperator GetOperator(CompareOperator operatorId);
    }
}
