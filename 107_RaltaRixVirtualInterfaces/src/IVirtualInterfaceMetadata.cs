using Torrovio.Remoting;

namespace RaltaRix.Virtual.Interfaces
{
    /// <summary>
    /// What a local virtual interface (one that runs in this process, not behind the broker) tells
    /// about the element it wraps, so that the container can create the virtual target for it.
    /// </summary>
    public interface IVirtualInterfaceMetadata
    {
        /// <summary>Type name of the virtual target to create.</summary>
        string VirtualTargetTypeName { get; }

        string NativeTypeName { get; }

        string NativeVersion { get; }

        IpcUri Uri { get; }

        IpcUri ParentUri { get; }

        /// <summary>The target created for the element, kept for later look-ups.</summary>
        RaltaRix.Adapters.ITarget Target { get; set; }
    }
}
