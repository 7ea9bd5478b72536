/*
 * Holds the list of feature entries read from the JSON file. Features starts as an empty list, so
 * a model built with the default constructor means no features.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Torrovio.Shared.FeatureSwitch.Models
{
    [DebuggerDisplay("Count = {Features.Count}")]
    public class FeatureSwitchModel
    {
        public List<FeatureSwitchItemModel> Features { get; set; } = new List<FeatureSwitchItemModel>();

        public FeatureSwitchModel() { }

        /// <summary>
        /// Copies the given entries into the new list. Null is rejected rather than treated as
        /// empty.
        /// </summary>
        public FeatureSwitchModel(IEnumerable<FeatureSwitchItemModel> features)
        {
            if (features == null)
            {
                throw new ArgumentNullException(nameof(features));
            }

            Features.AddRange(features);
        }
    }
}
