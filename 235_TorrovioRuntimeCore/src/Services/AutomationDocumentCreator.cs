/*
 * Creates a runtime automation document for a design component owner; the service provider
 * argument is not used.
 */
using System;
using RaltaRix.Automation;
using RaltaRix.Design;
using RaltaRix.Runtime;
using Torrovio.RaltaRix;

namespace Torrovio.Runtime.Core.Services;

[Service(typeof(IAutomationDocumentCreator), ServiceType.GloballyShared, SupportedContainers.RobotPackage)]
public class AutomationDocumentCreator : IAutomationDocumentCreator
{
	public IAutomationDocument CreateAutomationDocument(IDesignComponent owner, IServiceProvider serviceProvider)
	{
		return new RuntimeAutomationDocument(owner);
	}
}
