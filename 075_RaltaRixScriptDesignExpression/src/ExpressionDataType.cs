namespace RaltaRix.Script.Expression
{
    /// <summary>
    /// The type of value an expression identifier holds: text (<see cref="string"/>), a number (<see cref="double"/>),
    /// a truth value (<see cref="bool"/>) or a point in time (<see cref="System.DateTime"/>).
    /// </summary>
    public enum ExpressionDataType
    {
        String,
        Numeric,
        Boolean,
        DateTime
    }
}
