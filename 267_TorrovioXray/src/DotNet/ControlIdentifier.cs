/*
 * Builds an ordered list of enabled identification techniques for one framework and tries them in
 * turn until one returns a ghost. A lower priority number runs earlier, and equal priorities are
 * all kept.
 */
using System;
using System.Collections.Generic;
using Torrovio.Xray.DotNet.IdentificationTechniques;

namespace Torrovio.Xray.DotNet
{
    public class ControlIdentifier
    {
        private readonly IList<IIdentificationTechnique> mIdentificationTechniques;

        public ControlIdentifier(IFrameworkServices frameworkServices)
        {
            SortedList<int, IIdentificationTechnique> identificationTechiniques =
                new SortedList<int, IIdentificationTechnique>(new DuplicatePriorityComparer());
            HashSet<XrayTechniqueConfig> techniqueConfigs = frameworkServices.GetTechniqueConfigs();
            foreach (XrayTechniqueConfig xrayTechniqueConfig in techniqueConfigs)
            {
                if (xrayTechniqueConfig.Enabled)
                {
                    IIdentificationTechnique identificationTechnique =
                        IdentificationTechniqueFactory.GetIdentificationTechnique(xrayTechniqueConfig);
                    // A configured priority of -1 or less falls back to the technique's own
                    // DefaultPriority.
                    int priority = xrayTechniqueConfig.Priority > -1 ? xrayTechniqueConfig.Priority :
                        identificationTechnique.DefaultPriority;
                    identificationTechiniques.Add(priority, identificationTechnique);
                }
            }

            mIdentificationTechniques = identificationTechiniques.Values;
        }

        public Ghost IdentifyInstance(Ghost parent, object instance, IFrameworkServices frameworkServices, 
            string callingEventName)
        {
            Ghost ghost = null;
            int i = 0;
            // Stops at the first technique that returns a ghost. It returns null when every
            // technique fails or none is enabled.
            while (null == ghost && i < mIdentificationTechniques.Count)
            {
                IIdentificationTechnique identificationTechnique = mIdentificationTechniques[i++];
                ghost = identificationTechnique.IdentifyInstance(parent, instance, frameworkServices, callingEventName);
            }

            return ghost;
        }

        /// <summary>
        /// This comparer never reports equality, so SortedList.Add never rejects a duplicate
        /// priority. An equal key sorts after the existing ones: priorities 10, 5, 10 end up
        /// ordered 5, 10, 10.
        /// </summary>
        private sealed class DuplicatePriorityComparer : IComparer<int>
        {
            public int Compare(int x, int y)
            {
                int result = x.CompareTo(y);
                return result == 0 ? 1 : result;
            }
        }
    }
}
