/*
 * Contract that exposes recording settings and saves them, reporting success as a bool.
 */
using Torrovio.Design.Models;

namespace Torrovio.Recording.Services
{
    public interface IRecordingSettingsService
    {
        RecordingSettings Settings { get; }

        bool Save();
    }
}
