/*
 * Extends IDesignerLoaderService with the state a designer loader keeps. That state covers dirty
 * and pending-dirty flags, a loading flag, the id and stream being loaded, and the collected load
 * errors. BeginLoad loads into a host, and Save persists the design and returns a bool.
 */
using System;
using System.Collections;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.IO;

namespace RaltaRix.Design;

/// <summary>
///  Represents the interface to state information for the designer loader.
/// </summary>
public interface IDesignerLoader : IDisposable,
        IDesignerLoaderService
{
    /// <summary>
    /// 	Gets a value indicating that the designer loader is dirty and needed
    /// 	to be reloaded.
    /// </summary>
    bool IsDirty { get; }

    /// <summary>
    ///  Gets a value indicating whether the system is waiting for the loader to become
    /// 	un-busy to clear the dirty flag.
    /// </summary>
    bool IsDirtyPending { get; }

    /// <summary>
    ///  Gets a value indicating that the designer loader is in the process
    /// 	of loading a designer.
    /// </summary>
    bool Loading { get; }

    /// <summary>
    /// 	Gets the ID of the component being loaded.
    /// </summary>
    ComponentIdentity Id { get; }

    /// <summary>
    ///  Gets the stream that is being used to load the designer.
    /// </summary>
    Stream Stream { get; }

    /// <summary>
    /// 	Gets the errors that occur while loading the designer.
    /// </summary>
    ICollection Errors { get; }

    /// <summary>
    /// Begins loading the designer on the host. If BeginLoad is unable to load
    /// the given component, it may throw an exception or simply put the host
    /// in an error state.
    /// </summary>
    void BeginLoad(IDesignerLoaderHost host);

    /// <summary>
    /// Called to save the contents of the design
    /// </summary>
    bool Save();

    /// <summary>
    /// Sets or clears the dirty flag directly, outside of load and save.
    /// </summary>
    void ForceDirtyFlag(bool dirty);

    /// <summary>
    /// Empties the Errors collection, so errors from one load do not carry into the next.
    /// </summary>
    void ClearLoadErrors();
}
