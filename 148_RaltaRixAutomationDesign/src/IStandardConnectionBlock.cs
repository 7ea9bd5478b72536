/*
 * A connection block whose fittings are grouped into header and body sets, with GetAllFittings as
 * a third query. Default values are set by fitting name.
 */
using RaltaRix.Automation.Design.ConnectionBlocks;
using System.Collections.Generic;

namespace RaltaRix.Automation.Design
{
    public interface IStandardConnectionBlock : IConnectionBlock
    {
        /// <summary>
        /// Returns the parameter goports for the underlying type.
        /// </summary>
        IEnumerable<IFittingBlock> GetHeaderFittings();

        /// <summary>
        /// Returns the parameter goports for the underlying type.
        /// </summary>
        IEnumerable<IFittingBlock> GetBodyFittings();
        /// <summary>
        /// SetFittingsDefaultValue has the same signature as the one on IConnectionFittings.
        /// </summary>
        IEnumerable<IFittingBlock> GetAllFittings();
        void SetFittingsDefaultValue(string name, object value);
    }
}
