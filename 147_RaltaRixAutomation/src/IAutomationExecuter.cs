/*
 * Runs a named automation with arguments within a project, and reports its name and deployment
 * version.
 */
using System;
namespace RaltaRix.Automation
{
	public interface IAutomationExecuter
	{
		bool ProjectMatches(string projectName);
		bool ExecuteAutomation(string automationName, params object[] args);
		string GetProjectName();

		Version GetProjectDeploymentVersion();
	}

}
