/*
 * Runtime container that combines component, design component and service containers with a file
 * path. It also exposes its runtime context and a lookup of components by name.
 */
using System.ComponentModel;
using VeracodeAttributes;
using RaltaRix.Design;
using System.ComponentModel.Design;

namespace RaltaRix.Runtime
{
    #region IRuntimeContainer

    public interface IRuntimeContainer : IContainer, IDesignComponentContainer, IServiceContainer, IPathIdentifier
	{
		IRuntimeContext RuntimeContext { get; }
		IComponent GetComponent( string name );
	}

    #endregion
}
