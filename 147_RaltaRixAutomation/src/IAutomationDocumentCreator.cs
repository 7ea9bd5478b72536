/*
 * Factory that builds an automation document for an owning design component from the given
 * services.
 */
using System;
using RaltaRix.Design;

namespace RaltaRix.Automation
{
	public interface IAutomationDocumentCreator
	{
		IAutomationDocument CreateAutomationDocument(IDesignComponent owner, IServiceProvider serviceProvider);
	}

}
