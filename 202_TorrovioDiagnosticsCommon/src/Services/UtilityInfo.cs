/*
 * Abstract description of a diagnostics utility: name, description, flag and image source, all
 * supplied by derived classes.
 */
using System.Diagnostics.CodeAnalysis;

namespace Torrovio.Diagnostics.Common.Services
{
    [ExcludeFromCodeCoverage]
    public abstract class UtilityInfo
    {
        protected UtilityInfo()
        {
        }

        public abstract string Name { get; }
        public abstract string Description { get; }
        public abstract string Flag { get; }
        public abstract string ImageSource { get; }
    }
}
