/*
 * Try-pattern contract that yields a component identity and a newly-created flag from
 * CreateControlArgs.
 */
namespace RaltaRix.Adapters.Design
{
    public interface IWindowsControlInterrogator
    {
        bool TryGetOrCreateControl(RaltaRix.Design.CreateControlArgs args, out RaltaRix.Design.ComponentIdentity compId, out bool compNewlyCreated);
    }
}
