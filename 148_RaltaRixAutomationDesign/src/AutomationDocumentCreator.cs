/*
 * Creates automation documents for design components as a singleton service in the designer shell
 * and studio containers, wrapping the owner and service provider in a new AutomationDocument.
 */
#region Using Directives
using System;
using System.ComponentModel.Design;
using RaltaRix.Design;
using Torrovio.RaltaRix;
#endregion

namespace RaltaRix.Automation.Design
{
	[Service(typeof(IAutomationDocumentCreator), ServiceType.Singleton, SupportedContainers.DesignerShell | SupportedContainers.Studio)]
	public class AutomationDocumentCreator : IAutomationDocumentCreator
	{
		public IAutomationDocument CreateAutomationDocument(IDesignComponent owner, IServiceProvider serviceProvider)
		{
			// A null owner is rejected before tracing, because the trace message reads owner.Name.
			if(owner == null) throw new ArgumentNullException("owner");
			Diagnostics.Diagnostic.TraceVerbose(Diagnostics.TraceCategory.AUTOMATION,
				string.Format("AutomationDocumentCreator.CreateAutomationDocument({0})", owner.Name));
			return new AutomationDocument(owner, serviceProvider);
		}
	}
}
