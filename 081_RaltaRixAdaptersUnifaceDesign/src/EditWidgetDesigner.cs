using System;
using RaltaRix.Adapters.Virtual.Design;
using System.ComponentModel;

namespace RaltaRix.Adapters.Uniface.Design
{
    /// <summary>
    /// Designer for Uniface EditWidget.
    /// </summary>
    public class EditWidgetDesigner : VirtualTextBoxDesigner
	{
        #region Overrides

        /// <summary>
        /// The Type of the virtual control associated with this designer.
        /// </summary>
        public override Type GetControlType()
        {
            // Inherits the text-box designer's behaviour but links edit widgets to
            // EditWidgetControl as their virtual control.
            return typeof(EditWidgetControl);
        }


        #endregion // Overrides
	}
}
