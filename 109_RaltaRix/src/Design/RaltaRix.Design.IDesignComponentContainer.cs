/*
 * A component container that also exposes the design component that owns it.
 */
using System.ComponentModel;

namespace RaltaRix.Design;

public interface IDesignComponentContainer : IContainer
{
    /// <summary>
    /// Gets the owner of this contianer.
    /// </summary>
    IDesignComponent DesignComponent { get; }
}
