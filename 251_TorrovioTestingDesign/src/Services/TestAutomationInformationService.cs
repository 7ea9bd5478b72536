/*
 * Resolves an automation's entry-point method. The identity is looked up as a design component,
 * and the first dynamic method the reflector service reports for it is returned; the result is
 * null when there is no component or no method.
 */
using Torrovio.Core.ComponentServices;
using Torrovio.RaltaRix;
using System;
using System.Linq;
using System.Reflection;
namespace Torrovio.Testing.Design.Services
{
	 
	[Service(typeof(ITestAutomationInformationService), ServiceType.Parallel, SupportedContainers.Studio)]
	public class TestAutomationInformationService : ITestAutomationInformationService
	{
		private readonly IComponentInfoService mComponentInfoService;
		private readonly IReflectorService mReflectorService;

		public TestAutomationInformationService(IComponentInfoService componentInfoService, IReflectorService reflectorService)
		{
			mComponentInfoService = componentInfoService;
			mReflectorService = reflectorService;
		}

		public MethodInfo GetEntryPoint(global::RaltaRix.Design.ComponentIdentity automationId)
		{
			if (global::RaltaRix.Design.ComponentIdentity.IsNullOrEmpty(automationId))
			{
				throw new ArgumentNullException("automationId");
			}
			global::RaltaRix.Design.IDesignComponent designComponent = mComponentInfoService.GetDesignComponent(automationId);
			if (!(designComponent is null))
			{
				// Only the first method counts; any further dynamic methods are ignored.
				return mReflectorService.GetDynamicMethods(designComponent).FirstOrDefault();
			}
			return null;
		}
	}
}
