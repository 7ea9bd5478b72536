/*
 * A connection block for a conditional method that watches the method's condition fitting. When
 * the condition text changes, its parameter names are extracted and the whole condition is
 * validated. An invalid condition reopens the editor on the block's first body fitting, and a
 * valid one stores the parameter names on the method. Resetting the fitting resets the condition.
 */
using System;
using System.Collections.Generic;
using RaltaRix.Serialization;
using Northwoods.Go;
using RaltaRix.Design;
using System.Windows.Forms.Design;
using RaltaRix.Utils.Extensions;

namespace RaltaRix.Automation.Design.ConnectionBlocks
{
    public class ConditionBlock : ConnectionBlock
    {
        protected ConditionalMethod ConditionalMethod
        {
            // A direct cast, so a host of any other type throws InvalidCastException.
            get { return (ConditionalMethod)ConnectableHost; }
        }

        #region Conditional Fitting Event Listeners
        void conditionFitting_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            string stmt = (string)e.NewValue;
            ICollection<string> paramNames = ConditionalMethod.GetParamNames(stmt);
            // Parameter names are stored only after validation succeeds, so a rejected condition
            // leaves the earlier names in place.
            if (!ConditionalMethod.ValidateCondition(stmt, paramNames))
            {
                // Assumes that the first body fitting is the editable condition fitting; DoEdit
                // puts the user back into editing the text that was rejected.
                EditableFittingBlock editFitting = (EditableFittingBlock)BodyFittings[0];
                editFitting.DoEdit();
            }
            else
            {
                ConditionalMethod.SetParamNames(paramNames);
            }
        }

        void conditionFitting_FittingReset(object sender, EventArgs e)
        {
            ConditionalMethod.ResetCondition();
        }
        #endregion

        #region Overriden Methods

        /// <summary>
        /// Initialize the block and listen to the condition fitting
        /// </summary>
        public override void Initialize(IConnectableHost connectableHost, System.IServiceProvider serviceProvider, bool initialCreate)
        {
            base.Initialize(connectableHost, serviceProvider, initialCreate);
            // The handlers are attached after the base initialization, because ConditionalMethod
            // reads ConnectableHost.
            ConditionalMethod.ConditionFitting.ValueChanged += new ValueChangedEventHander(conditionFitting_ValueChanged);
            ConditionalMethod.ConditionFitting.FittingReset += new EventHandler(conditionFitting_FittingReset);
        }

        #endregion
    }
}
