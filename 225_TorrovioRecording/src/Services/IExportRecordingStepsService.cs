/*
 * Contract for exporting recorded steps to a Word document.
 */
using Torrovio.Recording.Models;
using System.Collections.Generic;
namespace Torrovio.Recording.Services
{
    public interface IExportRecordingStepsService
    {
        void ExportToWord(IEnumerable<Step> steps);
    }
}
