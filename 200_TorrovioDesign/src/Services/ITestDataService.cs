/*
 * Declares test data kept per automation identity. Callers add parameter values with a return
 * value, remove one entry, clear all, and read entries for one automation or as a map across all.
 */
using System.Collections.Generic;
using RaltaRix.Design;
using Torrovio.Design.Models;

namespace Torrovio.Design.Services;

public interface ITestDataService
{
    void AddTestData(ComponentIdentity automationId, object[] paramValues, object returnValue);
    /// <summary>
    /// Takes an entry of the kind GetAllTestData returns.
    /// </summary>
    void RemoveTestData(ComponentIdentity automationId, TestData entry);
    void ClearTestData(ComponentIdentity automationId);
    IEnumerable<TestData> GetAllTestData(ComponentIdentity automationId);
    IDictionary<ComponentIdentity, IEnumerable<TestData>> GetAllTestData();
}
