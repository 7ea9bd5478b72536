/*
 * Builds the code for a query's filter from its conditions. Each control condition gets an
 * intermediate expression from the compare operator chosen by its relationship. All conditions,
 * with their expressions, are then passed with the query string to the conditional expression
 * provider. The condition models are changed in place, so callers see the CodeExpression values
 * afterwards.
 */
using Torrovio.Applications.Design.Models;
using Torrovio.Design.CompareOperators;
using Torrovio.Design.Models;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;

namespace Torrovio.Applications.Design.Services;

[Service(typeof(IQueryTranslationService), ServiceType.Design, SupportedContainers.Designer)]
public class QueryTranslationService : IQueryTranslationService
{
    private readonly ICompareOperatorProvider mCompareOperatorProvider;
    private readonly IConditionalExpressionCodeProvider mConditionalExpressionCodeProvider;
    private readonly IControlModelService mControlModelService;

    public QueryTranslationService(
        ICompareOperatorProvider compareOperatorProvider,
        IConditionalExpressionCodeProvider conditionalExpressionCodeProvider,
        IControlModelService controlModelService)
    {
        mCompareOperatorProvider = compareOperatorProvider;
        mConditionalExpressionCodeProvider = conditionalExpressionCodeProvider;
        mControlModelService = controlModelService;
    }

    public string? GetConvertedCode(QueryModel queryModel)
    {
        if (queryModel == null) throw new ArgumentNullException(nameof(queryModel));

        // A query with no conditions of any kind has no code, and null is returned.
        if (!queryModel.Conditions.Any())
        {
            return null;
        }

        // Only control conditions are translated, and only they are handed to the provider below;
        // other condition kinds are ignored.
        foreach (var condition in queryModel.Conditions.OfType<ControlQueryConditionModel>())
        {
            var controlModel = mControlModelService.GetControlModel(queryModel.ControlModel, condition.ControlId);
            // A condition whose control can't be found in the query's control model keeps whatever
            // CodeExpression it already had.
            if (controlModel == null)
            {
                continue;
            }

            var @operator = mCompareOperatorProvider.GetOperator(condition.Relationship);
            
            // For control btnOk and property Text the left operand is "btnOk.Text"; a parameter
            // value "name" becomes "@name", and a literal value is passed as it is.
            var operand1 = $"{controlModel.SimpleSubControlName}.{condition.PropertyType}";
            var operand2 = condition.ValueSource == ValueSource.Parameter ?
                $"@{condition.Value}" :
                condition.Value;

            // A relationship with no operator sets the expression to null.
            condition.CodeExpression = @operator?.GetXPathIntermediateCodeExpression(
                operand1,
                operand2,
                condition.IgnoreCase ? CompareOptions.IgnoreCase : CompareOptions.None);
        }

        return mConditionalExpressionCodeProvider.GetConvertedCode(
            queryModel.QueryString,
            queryModel.Conditions.OfType<ControlQueryConditionModel>());
    }
}
