namespace RaltaRix.Script.Expression
{
    /// <summary>
    /// The names of the members of a generated expression class: the method that evaluates the expression
    /// and the read-only property that holds its result (backed by the field m + RESULT_PROPERTY_NAME).
    /// </summary>
    public static class ExpressionNameHelper
    {
        public const string RESULT_PROPERTY_NAME = "Result";

        public const string METHOD_NAME = "Evaluate";
    }
}
