/*
 * Contract that fills in a step's information, optionally without logging.
 */
using Torrovio.Recording.Models;

namespace Torrovio.Recording.Services
{
    public interface IStepInfoService
    {
        void SetInfo(Step step, bool suppressLogging = false);
    }
}
