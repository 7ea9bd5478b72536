/*
 * Contract that maps a design component to the ToolboxCategoryFilter that ToolboxService uses to
 * choose which model to load.
 */
using RaltaRix.Design;

using Torrovio.RaltaRix;
using Torrovio.Toolbox.Models;

using System.Diagnostics.CodeAnalysis;

namespace Torrovio.Toolbox.Services;

public interface IToolboxCategoryQualificationService
{
  ToolboxCategoryFilter GetFilter(IDesignComponent designComponent);
}
