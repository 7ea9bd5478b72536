/*
 * Contract returning a ProcessAnalysis for each process its implementation finds.
 */
namespace Torrovio.Diagnostics.EnvironmentService.Interfaces;

public interface IAnalysisService
{
    List<DataModels.ProcessAnalysis> FindInjectedProcesses();
}
