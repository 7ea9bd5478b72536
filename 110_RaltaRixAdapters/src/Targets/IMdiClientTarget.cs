/*
 * MDI client target that arranges its child windows by tiling them or cascading them.
 */
namespace RaltaRix.Adapters.Targets
{
    [NormalizedEventsName("MDI Client")]
    public interface IMdiClientTarget : IControlTarget
    {
        void TileChildrenHorizontally();
        void TileChildrenVertically();
        void CascadeChildren();
    }
}
