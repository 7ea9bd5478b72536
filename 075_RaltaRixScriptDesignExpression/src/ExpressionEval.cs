using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Linq;

namespace RaltaRix.Script.Expression
{
    /// <summary>
    /// A component holding an expression of the result type of its kind, the identifiers the expression reads
    /// (each with its data type) and whether the expression was last found valid.
    /// </summary>
    public abstract class ExpressionEval : Component
    {
        private string mExpression = string.Empty;

        protected ExpressionEval()
        {
        }

        protected ExpressionEval(IContainer container)
            : this()
        {
            container.Add(this);
        }

        /// <summary>
        /// The text of the expression; setting it brings <see cref="Identifiers"/> in line with it.
        /// </summary>
        public string Expression
        {
            get { return mExpression; }
            set
            {
                mExpression = value ?? string.Empty;
                Update();
            }
        }

        /// <summary>
        /// The type of the value the expression gives.
        /// </summary>
        [Browsable(false)]
        public abstract Type ResultType { get; }

        /// <summary>
        /// The data type an identifier takes until it is given another.
        /// </summary>
        protected abstract ExpressionDataType DefaultDataType { get; }

        /// <summary>
        /// Whether the expression compiled when it was last validated.
        /// </summary>
        [Browsable(false)]
        public bool Valid { get; set; }

        [Editor("RaltaRix.Script.Design.Expression.ExpressionIdentifiersEditor", typeof(UITypeEditor))]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public ExpressionIdentifierCollection Identifiers { get; } = new ExpressionIdentifierCollection();

        /// <summary>
        /// The identifiers the expression text reads, in the order they first appear, each with the data type
        /// it has in <see cref="Identifiers"/> (or the default one when it is not there yet).
        /// </summary>
        public IEnumerable<ExpressionIdentifier> GetIdentifiers(string expression)
        {
            return ExpressionHelper.GetIdentifiersByPosition(expression).Values.Distinct()
                .Select(name => Identifiers.FirstOrDefault(i => i.ID == name) ?? new ExpressionIdentifier(name, DefaultDataType))
                .ToList();
        }

        /// <summary>
        /// Brings <see cref="Identifiers"/> in line with the expression: the names it reads are added, those it no
        /// longer reads removed, and the data types of those kept stay.
        /// </summary>
        public void Update()
        {
            var identifiers = GetIdentifiers(mExpression).ToList();
            Identifiers.Clear();
            identifiers.ForEach(Identifiers.Add);
        }
    }

    /// <summary>
    /// An expression giving text.
    /// </summary>
    public class StringExpression : ExpressionEval
    {
        public StringExpression() { }

        public StringExpression(IContainer container) : base(container) { }

        public override Type ResultType => typeof(string);

        protected override ExpressionDataType DefaultDataType => ExpressionDataType.String;
    }

    /// <summary>
    /// An expression giving a number.
    /// </summary>
    public class NumericExpression : ExpressionEval
    {
        public NumericExpression() { }

        public NumericExpression(IContainer container) : base(container) { }

        public override Type ResultType => typeof(double);

        protected override ExpressionDataType DefaultDataType => ExpressionDataType.Numeric;
    }

    /// <summary>
    /// An expression giving true or false; its designer sets the data type of all its identifiers at once.
    /// </summary>
    [Designer("RaltaRix.Script.Design.Expression.BooleanExpressionDesigner")]
    public class BooleanExpression : ExpressionEval
    {
        public BooleanExpression() { }

        public BooleanExpression(IContainer container) : base(container) { }

        public override Type ResultType => typeof(bool);

        protected override ExpressionDataType DefaultDataType => ExpressionDataType.Boolean;
    }
}
