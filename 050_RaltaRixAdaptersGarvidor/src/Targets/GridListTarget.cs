/*
 * Gives grid-list windows their own type, inheriting all ListView behaviour unchanged.
 */
using RaltaRix.Adapters.Windows.Targets;

#nullable enable
namespace RaltaRix.Adapters.Garvidor.Targets;

public class GridListTarget : ListView
{
}
