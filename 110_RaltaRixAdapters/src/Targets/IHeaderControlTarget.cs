/*
 * Header control target that clicks a header by column index.
 */
namespace RaltaRix.Adapters.Targets
{
    public interface IHeaderControlTarget : IControlTarget
    {
        void ClickHeader(int column);
    }
}
