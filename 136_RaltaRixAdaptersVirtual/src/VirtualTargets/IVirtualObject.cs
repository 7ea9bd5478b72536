using RaltaRix.Adapters.Windows;
using Torrovio.Remoting;

namespace RaltaRix.Adapters.Virtual.VirtualTargets
{
    /// <summary>
    /// A target that stands for an object of a virtual (remotely interrogated) control.
    /// </summary>
    public interface IVirtualObject
    {
        /// <summary>
        /// The adapter that hosts the virtual object.
        /// </summary>
        IWindowsAdapter Adapter { get; }

        /// <summary>
        /// Binds the target to its remote object(s) and to the container that tracks it.
        /// </summary>
        void Initialize(IpcUri uri, object[] virtualControls, IVirtualControlContainer container);
    }
}
