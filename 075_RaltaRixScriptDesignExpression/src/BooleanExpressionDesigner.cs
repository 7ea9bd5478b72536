/*
 * Gives a BooleanExpression component design-time support. It offers one designer verb for each
 * ExpressionDataType name, and invoking a verb sets every identifier of the expression to that
 * data type. Initialize must run first to cache the component as mExpression, which both the Verbs
 * getter and the verb handler read. The verbs are built once, on first read, and then enabled or
 * disabled on every read. The handler wraps its edits in component change notifications so the
 * designer host records the change.
 */
using RaltaRix.Script.Expression;
using System;
using System.ComponentModel;
using System.ComponentModel.Design;

namespace RaltaRix.Script.Design.Expression
{
    public class BooleanExpressionDesigner : ComponentDesigner
    {
        #region Nestee -- BooleanExpressionVerb

        /// <summary>
        /// Keeps the enum name so the shared handler can tell which verb fired; the menu text is
        /// "Identifiers - " followed by that name.
        /// </summary>
        private class BooleanExpressionVerb : DesignerVerb
        {
            #region Field(s)

            public readonly string DataTypeName;

            #endregion Field(s)

            public BooleanExpressionVerb(string dataTypeName, EventHandler handler)
                : base("Identifiers - " + dataTypeName, handler)
            {
                DataTypeName = dataTypeName;
            }
        }

        #endregion Nestee -- BooleanExpressionVerb

        #region Member(s)

        #region Field(s)

        private BooleanExpression mExpression;
        private DesignerVerbCollection mVerbs;

        #endregion Field(s)

        #region Method(s)

        #region Event Handler(s)

        private void OnDataTypeName(object sender, EventArgs e)
        {
            // With no identifiers there is nothing to change, so the handler returns without
            // raising any change notification.
            if (mExpression.Identifiers.Count == 0)
            {
                return;
            }

            // The service is taken from the expression's site, and the handler throws before any
            // identifier is touched if it is absent.
            IComponentChangeService ccs = mExpression.Site.GetService(typeof(IComponentChangeService)) as IComponentChangeService;
            if (ccs == null)
            {
                throw new ServiceNotAvailableException(typeof(IComponentChangeService));
            }
            PropertyDescriptor propDesc = TypeDescriptor.GetProperties(Component)["Identifiers"];
            ccs.OnComponentChanging(Component, propDesc);

            // The verb's stored name is parsed back to the enum value; it came from Enum.GetNames,
            // so the parse matches an existing member.
            ExpressionDataType dt = (ExpressionDataType)Enum.Parse(typeof(ExpressionDataType), ((BooleanExpressionVerb)sender).DataTypeName);
            for (int index = 0; index < mExpression.Identifiers.Count; ++index)
            {
                ExpressionIdentifier ei = mExpression.Identifiers[index];
                ei.DataType = dt;
            }
            // Update is called once, after every identifier has its new data type and before the
            // change is reported.
            mExpression.Update();
            // Null is passed for both the old and new values.
            ccs.OnComponentChanged(mExpression, propDesc, null, null);
        }

        #endregion Event Handler(s)

        #endregion Method(s)

        #endregion Member(s)

        #region Base Class Member Overrides

        #region Method(s)

        public override void Initialize(IComponent component)
        {
            base.Initialize(component);
            mExpression = (BooleanExpression)Component;
        }

        public override void DoDefaultAction()
        {
            // don't need to do anything since this just creates verbs
        }

        #endregion Method(s)

        #region Propert(ies)

        public override DesignerVerbCollection Verbs
        {
            get
            {
                // build verbs?
                if (mVerbs == null)
                {
                    // build list of expression data types
                    mVerbs = new DesignerVerbCollection();
                    string[] dataTypeNames = Enum.GetNames(typeof(ExpressionDataType));
                    foreach (string dataTypeName in dataTypeNames)
                    {
                        BooleanExpressionVerb bev = new BooleanExpressionVerb(dataTypeName, OnDataTypeName);
                        mVerbs.Add(bev);
                    }
                }

                // design-mode and have identifiers?
                bool enabled = mExpression.Site.DesignMode && (mExpression.Identifiers.Count > 0);
                // enable/disable verbs
                foreach (BooleanExpressionVerb bev in mVerbs)
                {
                    bev.Enabled = enabled;
                }
                return mVerbs;
            }
        }

        #endregion Propert(ies)

        #endregion Base Class Member Overrides
    }
}
