/*
 * Binds a WindowDesigner subclass to one control type by overriding GetControlType, and adds no
 * state or other behaviour.
 */
using System;

using RaltaRix.Adapters.Windows;
using RaltaRix.Adapters.Windows.Design;
using RaltaRix.Adapters.FarpointOCX.Controls;

namespace RaltaRix.Adapters.FarpointOCX.Design
{
	/// <summary>
    /// Summary description for the FarpointSpread30Designer class.
    /// </summary>
	public class FarpointSpread30Designer : WindowDesigner 
    {
        /// <include file="FarpointSpread30Designer_GetControlType.doc.xml" path="//FarpointSpread30Designer/GetControlType/*" />
        public override Type GetControlType()
        {
            // Returns the Type object itself and creates no control, so each call gives the same
            // FarPointSpread30 type.
            return typeof(FarPointSpread30);
        }
	}

}
