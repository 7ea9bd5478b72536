/*
 * Edits the identifier collection of an ExpressionEval component. After an edit that was not
 * cancelled, it regenerates the expression source, validates it, and stores the result on the
 * component. CancelChanges sets a flag during the base edit, which makes EditValue skip this step.
 * The flag is cleared when each edit starts.
 */
using System;
using System.ComponentModel;
using RaltaRix.Script.Expression;
using RaltaRix.Design;
using System.Linq;
using RaltaRix.Utils.Extensions;
using RaltaRix.Automation.Design;

namespace RaltaRix.Script.Design.Expression
{
    public class ExpressionIdentifiersEditor : CustomCollectionEditor
    {
        private bool mCanceled;

        public ExpressionIdentifiersEditor(Type type)
            : base(type)
        {
            this.AllowItemsEdit = false;
            this.AllowMultiSelect = true;
            this.Text = "Identifiers Editor";
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            this.mCanceled = false;

            // The base editor runs the dialog, and CancelChanges may be called while it is open.
            ExpressionIdentifierCollection collection = (ExpressionIdentifierCollection)base.EditValue(context, provider, value);

            if (!mCanceled)
            {
                // A null context or a non-ExpressionEval instance skips validation, and the
                // collection is returned unchanged.
                ExpressionEval component = context?.Instance as ExpressionEval;

                if (component != null)
                {
                    IExpressionCodeGenerator generator = component.Site.GetService<IExpressionCodeGenerator>(/*throw*/ true);
                    
                    string expressionSource = generator.GenerateExpressionSource(component.Expression, collection.Cast<ExpressionIdentifier>().ToList(), component.ResultType);
                    var id = ExtendedProperty.GetUniqueId((System.ComponentModel.IComponent)component);
                    IExpressionValidator expressionValidator = component.Site.GetService<IExpressionValidator>(/*throw*/ true);
                    // The Valid value uses the component's current Expression and ResultType
                    // together with the edited identifiers.
                    component.Valid = expressionValidator.Validate(id, expressionSource);

                    component.Update();
                }
            }

            return collection;
        }

        protected override void CancelChanges()
        {
            this.mCanceled = true;

            base.CancelChanges();
        }
    }
}
