/*
 * Represents one control in a screenshot as a bindable node that carries an id, a display name and
 * a subcontrol name, and holds its child controls in a sorted observable collection. CompareTo
 * orders models by ComponentName without regard to case, which gives a sort order for lists of
 * these models.
 */
using System;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.Studio.Shared.Collections;

namespace Torrovio.Applications.Design.Models
{
    /// <summary>
    /// Definition of a single control in a screenshot.
    /// </summary>
    public class ControlModel : ModelBindableBase, IComparable<ControlModel>
    {
        /// <summary>
        /// Gets or sets the component id. Used for control matching
        /// </summary>
        public string CompId { get; set; }

        /// <summary>
        /// Gets or sets the name of the component
        /// </summary>
        public string ComponentName { get; set; }

        /// <summary>
        /// Used for excluding items based on Subcontrol Type
        /// </summary>
        public string SimpleSubControlName { get; set; }

        /// <summary>
        /// Allows comparison between two control models
        /// </summary>
        /// <param name="controlModel">ControlModel</param>
        /// <returns>Negative number if less than, positive number if greater than, zero if equal.</returns>
        public int CompareTo(ControlModel controlModel)
        {
            // If the argument is null or either name is blank, the method reports the two models
            // as equal instead of throwing, so such models have no defined position relative to
            // the others.
            if (controlModel == null ||
                string.IsNullOrWhiteSpace(this.ComponentName) ||
                string.IsNullOrWhiteSpace(controlModel.ComponentName))
            {
                return 0;
            }

            // The comparison is ordinal and ignores case: "button" against "Button" gives 0, and
            // "Alpha" against "beta" gives a negative result.
            return string.Compare(this.ComponentName, controlModel.ComponentName, StringComparison.OrdinalIgnoreCase);
        }
        


        /// <summary>
        /// Gets or sets a collection of child controls (contained within parent control).
        /// </summary>
        public SortedObservableCollection<ControlModel> ChildControlModels { get; set; } = new SortedObservableCollection<ControlModel>();
    }
}
