/*
 * Pauses global commands and resumes them.
 */
namespace Torrovio.RaltaRix.Design;

public interface IStudioCommandController
{
    void PauseGlobalCommands();
    void ResumeGlobalCommands();
}
