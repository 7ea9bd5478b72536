/*
 * Component designer that removes the Name entry from the properties it exposes, so the property
 * browser neither shows nor edits it.
 */
using System;

using System.Windows.Forms;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design; 
using System.Collections;
using System.Collections.Generic;
using RaltaRix.Design;
using System.ComponentModel.Design.Serialization;

using Northwoods.Go;
using RaltaRix.Automation.Attributes;
using RaltaRix.Utils;
using RaltaRix.Automation;
using RaltaRix.Automation.Variables;

namespace RaltaRix.Automation.Design
{
	/// <summary>
	/// Designer that hides the Name property.
	/// </summary>
	public class SuppressNameDesigner : ComponentDesigner
	{ 
		/// <summary>
		/// Changes the public visibility of a property in the property browser.
		/// </summary>
	    protected override void PreFilterProperties(System.Collections.IDictionary properties) 
		{ 
	        // The check leaves the dictionary untouched when there is no Name entry.
	        if (properties.Contains("Name")) 
			{ 
	            properties.Remove("Name"); 
	        } 
	    } 
	}
}
