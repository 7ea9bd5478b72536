/*
 * Holds a list of query conditions, the parameters they use and the expression that combines them.
 * The default combining text is derived from the conditions: a single condition gets a fixed
 * phrase, and two or more are joined with AND by their Ids. The advanced expression, its
 * validation error and its validity flag are plain bindable state that this model stores but does
 * not compute.
 */
using System.Collections.ObjectModel;
using Torrovio.Design.Services;
using Torrovio.Core.Shared.ViewModels;
using Newtonsoft.Json;
using System.Linq;
using Torrovio.Design.UI.Converters;

namespace Torrovio.Design.Models
{
    public class QueryConditionBuilderModel : BindableBase, IQueryConditionBuilder
    {
        #region Constructors

        public QueryConditionBuilderModel() { }

        #endregion

        #region Properties

        /// <summary>
        /// The setter accepts any collection. Both expression getters read Conditions, so it must
        /// be non-null whenever they are used.
        /// </summary>
        [JsonConverter(typeof(QueryConditionCollectionConverter))]
        public ObservableCollection<IQueryCondition> Conditions
        {
            get => mConditions;
            set
            {
                mConditions = value;
                RaisePropertyChanged(nameof(Conditions));
            }
        }

        /// <summary>
        /// Plain auto-property with no change notification, unlike the other properties.
        /// </summary>
        public ObservableCollection<ControlQueryParameterModel> Parameters { get; set; } = new ObservableCollection<ControlQueryParameterModel>();

        public string AdvancedConditionalExpression
        {
            get => mAdvancedConditionalExpression;
            set
            {
                mAdvancedConditionalExpression = value;
                RaisePropertyChanged(nameof(AdvancedConditionalExpression));
            }
        }

        /// <summary>
        /// Default conditional expression is flattened to AND all the conditions
        /// </summary>
        public string DefaultConditionalExpression => string.Join(" AND ", Conditions.Select(validation => validation.Id));

        /// <summary>
        /// One condition yields "1 evaluates to TRUE" whatever its Id. Conditions with Ids 2 and 3
        /// yield "2 AND 3", and an empty list yields an empty string.
        /// </summary>
        public string ConditionalExpression => Conditions.Count == 1 ? BASIC_EXPRESSION_SINGLE_CONDITION : DefaultConditionalExpression;

        public string ExpressionValidationError
        {
            get => mExpressionValidationError;
            set
            {
                mExpressionValidationError = value;
                RaisePropertyChanged(nameof(ExpressionValidationError));
            }
        }

        public bool AdvancedConditionEnabled
        {
            get => mAdvancedConditionEnabled;
            set
            {
                mAdvancedConditionEnabled = value;
                RaisePropertyChanged(nameof(AdvancedConditionEnabled));
            }
        }

        public bool IsExpressionValid
        {
            get => mIsExpressionValid;
            set
            {
                mIsExpressionValid = value;
                RaisePropertyChanged(nameof(IsExpressionValid));
            }
        }

        #endregion

        #region Private declarations

        private const string BASIC_EXPRESSION_SINGLE_CONDITION = "1 evaluates to TRUE";
        private ObservableCollection<IQueryCondition> mConditions = new ObservableCollection<IQueryCondition>();
        private ObservableCollection<ControlQueryParameterModel> mParameters = new ObservableCollection<ControlQueryParameterModel>();
        private string mAdvancedConditionalExpression;
        private string mExpressionValidationError;
        private bool mAdvancedConditionEnabled;
        /// <summary>
        /// Starts true, so an untouched expression counts as valid.
        /// </summary>
        private bool mIsExpressionValid = true;

        #endregion
    }
}
