/*
 * Bindable entry that pairs a manager Type, which the constructor rejects when null, with the
 * IToolboxManagerControl content created for it, if any.
 */
using Torrovio.Core.Shared.ViewModels;
using Torrovio.Toolbox.Services;

using System.Diagnostics;
using RaltaRix.Utils.Extensions;

namespace Torrovio.Toolbox.Models;

[DebuggerDisplay("{Type}")]
public class ToolboxManagerItemModel : ModelBindableBase
{
  public ToolboxManagerItemModel(Type type)
  {
    ArgumentNullException.ThrowIfNull(type);

    Type = type;
  }

  public Type Type { get; }
  public IToolboxManagerControl? Content { get; set; }
}
