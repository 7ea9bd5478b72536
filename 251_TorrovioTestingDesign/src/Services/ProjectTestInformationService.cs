/*
 * Gathers the project's test information by walking every automation component file in the
 * workspace. An automation with a test case set contributes that set. When includeLegacyTests is
 * true, an automation without a set is listed by its id if its IsUnitTest property is true.
 * Automations with neither are left out.
 */
using Torrovio.RaltaRix;
using RaltaRix.Design;
using Torrovio.Core.ComponentServices;
using Torrovio.Design.Services;
using Torrovio.Testing.Models;
using Torrovio.Testing.Services;

namespace Torrovio.Testing.Design.Services
{
    [Service(typeof(IProjectTestInformationService), ServiceType.Transient, SupportedContainers.Designer)]
    public class ProjectTestInformationService : IProjectTestInformationService
    {
        private readonly IWorkspaceHelperService mWorkspaceHelperService;
        private readonly ITestCaseLoader mTestCaseLoader;
        private readonly IComponentInfoService mComponentInfoService;
        
        public ProjectTestInformationService(IWorkspaceHelperService workspaceHelperService, ITestCaseLoader testCaseLoader, IComponentInfoService componentInfoService)
        {
            mWorkspaceHelperService = workspaceHelperService;
            mTestCaseLoader = testCaseLoader;
            mComponentInfoService = componentInfoService;
        }
        
        public ProjectTestInformation GetTestInformation(bool includeLegacyTests)
        {
            ProjectTestInformation projectTestInformation = new ProjectTestInformation();
            var automations = mWorkspaceHelperService.GetDesignComponentFiles(DesignComponentKind.Automation);
            foreach (var automation in automations)
            {
                var automationId = new ComponentIdentity(automation.Id);
                var taf = mTestCaseLoader.GetTestCaseSet(automationId);
                // A set takes precedence, because IsUnitTest is read only when there is no set. As
                // a result, one automation never appears in both lists.
                if (taf != null)
                {
                    projectTestInformation.AutomationTestCaseSets.Add(taf);
                }
                else if(includeLegacyTests)
                {
                    // The property is read by the literal name "IsUnitTest" as a bool.
                    var isUnitTest = mComponentInfoService.GetPropertyValue<bool>(automationId, "IsUnitTest");
                    if (isUnitTest)
                    {
                        projectTestInformation.LegacyTestAutomationIds.Add(automationId);
                    }
                }
            }
            return projectTestInformation;
        }
    }
}
