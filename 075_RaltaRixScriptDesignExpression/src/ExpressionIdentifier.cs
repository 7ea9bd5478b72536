using System;

namespace RaltaRix.Script.Expression
{
    /// <summary>
    /// A name an expression uses: the generated expression class gets a settable property of this name and type,
    /// which is given its value before the expression is evaluated.
    /// </summary>
    public class ExpressionIdentifier
    {
        public ExpressionIdentifier(string id, Type type)
        {
            ID = id;
            Type = type;
        }

        public string ID { get; }

        public Type Type { get; }
    }
}
