/*
 * Sets, then clears, the design component currently recorded as being created.
 */
using RaltaRix.Design;

namespace Torrovio.RaltaRix.Design;

public interface IAssemblyReferenceManager
{
    public void SetCreatingDesignComponent(IDesignComponent designComponent);

    public void ClearCreatingDesignComponent();
}
