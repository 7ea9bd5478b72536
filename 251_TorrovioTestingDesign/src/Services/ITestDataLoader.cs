/*
 * Contract for getting, listing, replacing and deleting AutomationTestDataSet objects, each keyed
 * by its automation's ComponentIdentity.
 */
using RaltaRix.Design;
using Torrovio.Testing.Models;
using System.Collections.Generic;

namespace Torrovio.Testing.Design.Services
{
	public interface ITestDataLoader
	{
        AutomationTestDataSet GetTestDataSet(ComponentIdentity automationId);
        IEnumerable<AutomationTestDataSet> GetTestDataSets();
        void UpdateTestDataSet(ComponentIdentity automationId, AutomationTestDataSet testDataSet);
        void DeleteTestDataSet(ComponentIdentity automationId);
	}
}
