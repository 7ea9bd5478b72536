/*
 * Contract that is initialized with a design component and reports toolbox action changes through
 * an event.
 */
using Torrovio.Toolbox.Models;

using RaltaRix.Design;

namespace Torrovio.Toolbox.Services;

public interface IToolboxActionChangeService
{
  void Initialize(IDesignComponent designComponent);

  event EventHandler<ToolboxActionEventArgs>? ToolboxActionChanged;
}
