/*
 * Contract for spotting login sequences in steps; IsLoginDetected returns the user name, password
 * and login steps through out parameters.
 */
using Torrovio.Recording.Models;
using System.Collections.Generic;

namespace Torrovio.Recording.Services
{
    public interface ILoginDetectionService
    {
        bool IsLoginDetected(IEnumerable<Step> steps, out Step userNameStep, out Step passwordStep, out Step loginStep);

        bool IsLoginStep(Step step);
    }
}
