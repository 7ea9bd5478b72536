/*
 * Extends the standard DesignerVerb with flags for refreshing, read-only designers, scope and
 * grouping. The constructors form two chains. One chain uses a shared command ID built from the
 * empty Guid and an offset above the standard last verb ID. The other chain takes a command ID
 * from the caller. In both chains, each longer overload calls the shorter one and then sets one
 * more property.
 */
using Torrovio.Shared;
using System;
using System.ComponentModel.Design;

namespace Torrovio.RaltaRix.Design;

public class ExtendedDesignerVerb : DesignerVerb
{
    /// <summary>
    /// Every instance built without an explicit CommandID shares this value, so all those verbs
    /// report the same command.
    /// </summary>
    private static readonly CommandID mCommandID = new(Guid.Empty, StandardCommands.VerbLast.ID + 1000);

    public ExtendedDesignerVerb(string text,
                                EventHandler handler) : base(text, handler, mCommandID)
    {
    }

    public ExtendedDesignerVerb(string text,
                                EventHandler handler,
                                bool shouldRefreshAll) : this(text, handler)
    {
        ShouldRefreshAll = shouldRefreshAll;
    }

    public ExtendedDesignerVerb(string text,
                                EventHandler handler,
                                bool shouldRefreshAll,
                                bool supportsReadOnlyDesigner) : this(text, handler, shouldRefreshAll)
    {
        SupportsReadOnlyDesigner = supportsReadOnlyDesigner;
    }

    public ExtendedDesignerVerb(string text,
                                EventHandler handler,
                                bool shouldRefreshAll,
                                bool supportsReadOnlyDesigner,
                                DesignerVerbScope scope) : this(text, handler, shouldRefreshAll, supportsReadOnlyDesigner)
    {
        Scope = scope;
    }

    /// <summary>
    /// This chain takes no scope argument, so verbs built through it keep Scope as Always unless a
    /// derived class sets it.
    /// </summary>
    public ExtendedDesignerVerb(string text,
                                EventHandler handler,
                                CommandID startCommandID) : base(text, handler, startCommandID)
    {

    }

    public ExtendedDesignerVerb(string text,
                                EventHandler handler,
                                CommandID startCommandID,
                                bool shouldRefreshAll) : this(text, handler, startCommandID)
    {
        ShouldRefreshAll = shouldRefreshAll;
    }

    public ExtendedDesignerVerb(string text,
                                EventHandler handler,
                                CommandID startCommandID,
                                bool shouldRefreshAll,
                                bool supportsReadOnlyDesigner) : this(text, handler, startCommandID, shouldRefreshAll)
    {
        SupportsReadOnlyDesigner = supportsReadOnlyDesigner;
    }

    public bool ShouldRefreshAll { get; }

    /// <summary>
    /// Defaults to true; only the overloads that take supportsReadOnlyDesigner can make it false.
    /// </summary>
    public bool SupportsReadOnlyDesigner { get; } = true;

    public DesignerVerbScope Scope { get; protected set; } = DesignerVerbScope.Always;

    /// <summary>
    /// Unlike the other flags, this can be changed after construction; it is on by default.
    /// </summary>
    public bool ShouldBeGrouped { get; set; } = true;
}
