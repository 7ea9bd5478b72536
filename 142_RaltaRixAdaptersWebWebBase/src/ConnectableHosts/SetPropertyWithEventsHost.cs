/*
 * Fills in preset defaults for event-list parameters before the base class builds the data
 * fittings from those parameters.
 */
using System;
using System.ComponentModel.Design;
using Torrovio.UIAutomation;
using RaltaRix.Automation;
using System.ComponentModel;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Controls;
using Torrovio.RaltaRix;

namespace RaltaRix.Adapters.Web.WebBase.ConnectableHosts
{
	// For every parameter of type HtmlEvent2List that has no default value, this host assigns
	// the preset default that HtmlEvent2List provides for the parameter's name.
	internal class SetPropertyWithEventsHost : ConnectableMethod
	{
		protected override void CreateDataFittings()
		{
			// Only the first member prototype is examined, and any others keep their parameters as
			// they are.
			MemberPrototype prototype = MemberPrototypes[0];
			Automation.ParameterPrototypeCollection paramIList = prototype.Signature.ParameterPrototype;
			for (int p = 0; p < paramIList.Count; p++)
			{
				ParameterPrototype theParam = paramIList.GetForPosition(p);
				// Compares exact full type names, so a parameter typed as a subclass of
				// HtmlEvent2List does not match.
				if (string.Equals(theParam.TypeName, typeof(HtmlEvent2List).FullName))
				{
					if (theParam.DefaultValue == null)
					{
						theParam.DefaultValue = HtmlEvent2List.GetDefault(theParam.ParamName);
						theParam.DefaultSet = true;
					}
				}
			}
			// Called last so that the base fittings see the defaults assigned above.
			base.CreateDataFittings();
		}
	}
}
