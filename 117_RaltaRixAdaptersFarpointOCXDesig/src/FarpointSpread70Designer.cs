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
    /// Summary description for the FarpointSpread70Designer class.
    /// </summary>
	public class FarpointSpread70Designer : WindowDesigner
    {
        /// <include file="FarpointSpread70Designer_GetControlType.doc.xml" path="//FarpointSpread70Designer/GetControlType/*" />
        public override Type GetControlType()
        {
            // Returns the Type object for FarpointSpread70, spelled with a lower-case p as the
            // class is named, and creates no control.
            return typeof(FarpointSpread70);
        }
	}
}
