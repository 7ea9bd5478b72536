/*
 * Holds the base description of a diagnostics service: abstract identity properties plus a list of
 * its utilities that derived classes fill in.
 */
using Torrovio.Diagnostics.Common.Services.Utilities;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Torrovio.Diagnostics.Common.Services
{
    [ExcludeFromCodeCoverage]
    public abstract class BaseServiceInfo : IServiceInfo
    {
        protected BaseServiceInfo()
        {
            Utilities = new List<IUtilityInfo>();
        }

        public abstract Type Type { get; }

        public abstract string Flag { get; }

        public abstract string Name { get; }

        public abstract string ShortName { get; }

        public abstract string ImageSource { get; }

        public abstract string Description { get; }

        /// <summary>
        /// The list reference is fixed at construction; only its contents change.
        /// </summary>
        public List<IUtilityInfo> Utilities { get; }

        public IUtilityInfo GetUtilityInfo(Type utilityType)
        {
            // Returns the first utility whose Type matches exactly, or null when none does.
            return Utilities.Find(u => u.Type == utilityType);
        }
    }
}
