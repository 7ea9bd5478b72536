using System;
using RaltaRix.Adapters.Virtual.Design;
using System.ComponentModel;

namespace RaltaRix.Adapters.Uniface.Design
{
	/// <summary>
	/// Designer for Uniface UniText.
	/// </summary>
	public class UniTextDesigner : VirtualTextBoxDesigner
	{
        #region Overrides

		/// <summary>
		/// The Type of the virtual control associated with this designer.
		/// </summary>
        public override Type GetControlType()
        {
            // Text fields share the text-box designer but link to UniTextControl, not
            // EditWidgetControl.
            return typeof(UniTextControl);
        }


        #endregion // Overrides
	}
}
