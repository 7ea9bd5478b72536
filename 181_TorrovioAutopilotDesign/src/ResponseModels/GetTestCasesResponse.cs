/*
 * Holds the generated test cases as a JSON string plus their names; UnitTestsGenerationService
 * also uses Reasoning alone to report failures and cancellation.
 */
using System.Collections.Generic;

namespace Torrovio.Autopilot.Design.ResponseModels
{
  public class GetTestCasesResponse
  {
    public string Reasoning { get; set; }
    public string TestCasesJson { get; set; }
    public IEnumerable<string> TestCaseNames { get; set; } = new List<string>();
  }
}
