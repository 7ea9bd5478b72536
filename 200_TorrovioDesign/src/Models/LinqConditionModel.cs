/*
 * Holds one query condition: the selected field, the value it is compared against, and UI state
 * for choosing a comparison. Field and ExpectedValue are serialized. SelectedFieldDescriptor and
 * the list of compare operators are excluded from JSON and must be rebuilt after loading. Each
 * setter stores the value and raises a change notification, even when the value is unchanged.
 */
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using Torrovio.Design.CompareOperators;
using Torrovio.Studio.Shared;

namespace Torrovio.Design.Models
{
    public class LinqConditionModel : BaseQueryConditionModel
    {
        private SubPropertyItemModel mField;
        private object mExpectedValue;
        private IMethodDescriptor mSelectedFieldDescriptor;

        /// <summary>
        /// Starts empty rather than null, so bindings can enumerate it before any operators are
        /// loaded.
        /// </summary>
        private ObservableCollection<ICompareOperator> mRelationships = new ObservableCollection<ICompareOperator>();

        public SubPropertyItemModel Field
        {
            get => mField;
            set
            {
                mField = value;
                RaisePropertyChanged(nameof(Field));
            }
        }

        public object ExpectedValue
        {
            get => mExpectedValue;
            set
            {
                mExpectedValue = value;
                RaisePropertyChanged(nameof(ExpectedValue));
            }
        }

        [JsonIgnore]
        public IMethodDescriptor SelectedFieldDescriptor
        {
            get => mSelectedFieldDescriptor;
            set
            {
                mSelectedFieldDescriptor = value;
                RaisePropertyChanged(nameof(SelectedFieldDescriptor));
            }
        }

        [JsonIgnore]
        public ObservableCollection<ICompareOperator> Relationships
        {
            // Replacing the collection raises Relationships; adding or removing items notifies
            // through the ObservableCollection itself.
            get => mRelationships;
            set
            {
                mRelationships = value;
                RaisePropertyChanged(nameof(Relationships));
            }
        }
    }
}
