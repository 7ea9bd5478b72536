/*
 * Contract that shows a process identifier model and returns a model from Show.
 */
using RaltaRix.Adapters.Windows.Models;

namespace Torrovio.Applications.Design.Services;

public interface IEmulatorDetailsWindowService
{
    ProcessIdentifierModel Show(ProcessIdentifierModel model);
}
