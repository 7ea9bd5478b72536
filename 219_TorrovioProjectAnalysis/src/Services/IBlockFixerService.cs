/*
 * Adjusts the blocks of an automation model in place.
 */
using Torrovio.ProjectAnalysis.Models;

namespace Torrovio.ProjectAnalysis.Services
{
    public interface IBlockFixerService
    {
        void FixupBlocks(AutomationModel automation);
    }
}
