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

        public ExpressionIdentifier(string id, ExpressionDataType dataType)
            : this(id, ToType(dataType))
        {
        }

        public string ID { get; }

        public Type Type { get; private set; }

        /// <summary>
        /// The identifier's type as one of the expression data types; setting it changes <see cref="Type"/>.
        /// </summary>
        public ExpressionDataType DataType
        {
            get
            {
                if (Type == typeof(string)) return ExpressionDataType.String;
                if (Type == typeof(bool)) return ExpressionDataType.Boolean;
                if (Type == typeof(DateTime)) return ExpressionDataType.DateTime;
                if (Type == typeof(double)) return ExpressionDataType.Numeric;
                throw new InvalidOperationException($"Identifier '{ID}' is of type {Type}, which is no expression data type.");
            }
            set { Type = ToType(value); }
        }

        public static Type ToType(ExpressionDataType dataType)
        {
            switch (dataType)
            {
                case ExpressionDataType.String: return typeof(string);
                case ExpressionDataType.Numeric: return typeof(double);
                case ExpressionDataType.Boolean: return typeof(bool);
                case ExpressionDataType.DateTime: return typeof(DateTime);
                default: throw new ArgumentOutOfRangeException(nameof(dataType), dataType, null);
            }
        }

        public override string ToString() => ID;
    }
}
