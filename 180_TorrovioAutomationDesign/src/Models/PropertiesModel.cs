/*
 * Plain, non-notifying pairing of a Type with an observable list of its sub-property items.
 */
using System.Collections.ObjectModel;
using Torrovio.Design.Models;

namespace Torrovio.Automation.Design.Models
{
    public class PropertiesModel
    {
        #region Properties

        public Type Type { get; set; }

        public ObservableCollection<SubPropertyItemModel> Properties { get; set; }

        #endregion
    }
}
