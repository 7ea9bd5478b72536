using System;
using System.ComponentModel.Design;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using RaltaRix.Utils.Extensions;
using Torrovio.RaltaRix.Services;

namespace Torrovio.Design.Services;

/// <summary>
/// An implementation of <see cref="IUndoEngineService"/>.
/// </summary>
[ExcludeFromCodeCoverage]
public class UndoEngineService : IUndoEngineService, IDisposable
{
    /// <summary>
    /// This is a hack to fix an issue in some versions of Visual Studio, resulting in a undo action being recorded
    /// when no changes were made. Since it is an internal type, we need to reflect it to make comparison.
    /// </summary>
    private readonly Type mReflectEventDescriptorType;

    /// <summary>
    /// An instance of <see cref="IComponentChangeService"/>.
    /// </summary>
    private IComponentChangeService mComponentChangeService;

    /// <summary>
    /// Caches whether a transaction is currently in progress, used to fix an issue in some versions of Visual
    /// Studio, resulting in a undo action being recorded when no changes were made.
    /// </summary>
    private bool mTransactionInProgress;

    /// <summary>
    /// An instance of <see cref="IDesignerHost"/> which hosts the designer containing the undo engine.
    /// </summary>
    private IDesignerHost mDesignerHost;

    /// <summary>
    /// An instance of <see cref="InternalUndoEngine"/>.
    /// </summary>
    private InternalUndoEngine mUndoEngine;

    /// <summary>
    /// Constructor for a <see cref="UndoEngineService"/>.
    /// </summary>
    public UndoEngineService(IDesignerHost designerHost)
    {
        mDesignerHost = designerHost;

        // Construction fails if the type is not found, so a service instance always holds a
        // non-null descriptor type.
        mReflectEventDescriptorType = typeof(System.ComponentModel.EventDescriptor).Assembly.GetTypes()
            .FirstOrDefault(t => t.IsClass && t.Name == "ReflectEventDescriptor");
        if (mReflectEventDescriptorType is null)
        {
            throw new ApplicationException("UndoEngineService failed to resolve ReflectEventDescriptor type.");
        }

        // Handlers are attached before the undo engine is created, so on a multicast event this
        // service's handler runs before any handler the engine adds later.
        mComponentChangeService = mDesignerHost.GetService<IComponentChangeService>(true);
        mComponentChangeService.ComponentChanged += OnComponentChanged;
        mDesignerHost.TransactionOpening += OnTransactionOpening;
        mDesignerHost.TransactionClosed += OnTransactionClosed;
        mUndoEngine = new InternalUndoEngine(mDesignerHost);
    }

    /// <inheritdoc />
    public void Dispose()
    {
        // Each reference is unhooked and nulled, so calling Dispose a second time does nothing.
        if (mUndoEngine is not null)
        {
            mUndoEngine.Dispose();
            mUndoEngine = null;
        }

        if (mComponentChangeService is not null)
        {
            mComponentChangeService.ComponentChanged -= OnComponentChanged;
            mComponentChangeService = null;
        }

        if (mDesignerHost is not null)
        {
            mDesignerHost.TransactionOpening -= OnTransactionOpening;
            mDesignerHost.TransactionClosed -= OnTransactionClosed;
            mDesignerHost = null;
        }
    }

    #region IUndoEngineService Members

    /// <inheritdoc />
    public object UndoEngine => mUndoEngine;

    /// <inheritdoc />
    public bool Enabled
    {
        // Must not be used after Dispose. Unlike UndoInProgress, these members do not check for a
        // disposed engine.
        get => mUndoEngine.Enabled;
        set => mUndoEngine.Enabled = value;
    }

    /// <inheritdoc />
    public bool UndoInProgress => mUndoEngine is not null && mUndoEngine.UndoInProgress;

    /// <inheritdoc />
    public bool CanUndo => mUndoEngine.CanUndo;

    /// <inheritdoc />
    public bool CanRedo => mUndoEngine.CanRedo;

    /// <inheritdoc />
    public void Undo()
    {
        mUndoEngine.Undo();
    }

    /// <inheritdoc />
    public void Redo()
    {
        mUndoEngine.Redo();
    }

    #endregion

    #region Private methods

    /// <summary>
    /// Called when a change is made to a component's properties or methods to detect no-op events.
    /// This method avoids a bug in Visual Studio where an undo action is on the stack, but no changes
    /// are made (it looks like no change from the user's perspective when using undo/redo).
    /// </summary>
    /// <param name="sender">Event sender.</param>
    /// <param name="e">Event arguments.</param>
    private void OnComponentChanged(object sender, ComponentChangedEventArgs e)
    {
        // Changes that carry no member are left to the undo engine without filtering.
        if (mUndoEngine is null || e.Member is null)
        {
            return;
        }
        
        // This event can be raised from a change to a component's properties or methods. There is a bug in Visual
        // Studio where a design change is reported when the component is loaded. Thus if we are not in a transaction
        // and the change is a Event or method change, then we demarcate the change as one not to place on the
        // undo stack via mUndoEngine.IgnoreNext(). Our last ditch effort to snuff out this bug.
        if (!mTransactionInProgress && e.Member.GetType() == mReflectEventDescriptorType)
        {
            // The check above compares exact types, so a subclass of the descriptor type is not
            // filtered.
            mUndoEngine.IgnoreNext();
        }
    }

    /// <summary>
    /// Called when a transaction is closed.
    /// </summary>
    /// <param name="sender">Event sender.</param>
    /// <param name="e">Event arguments.</param>
    private void OnTransactionClosed(object sender, DesignerTransactionCloseEventArgs e)
    {
        // This is a single flag, not a depth count. Any close clears it, whatever other
        // transactions are still open.
        mTransactionInProgress = false;
    }

    /// <summary>
    /// Called when a transaction is opening.
    /// </summary>
    /// <param name="sender">Event sender.</param>
    /// <param name="e">Event arguments.</param>
    private void OnTransactionOpening(object sender, EventArgs e)
    {
        mTransactionInProgress = true;
    }

    #endregion
}
