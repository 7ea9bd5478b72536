/*
 * A designer verb that carries the component identity and debug editor it acts on, and is limited
 * to the debug scope.
 */
using Torrovio.Shared;
using RaltaRix.Design;
using System;

namespace Torrovio.RaltaRix.Design;

public class DebugEditorDesignerVerb : ExtendedDesignerVerb
{
    public DebugEditorDesignerVerb(string text,
                                   ComponentIdentity componentId,
                                   IDebugEditor editor,
                                   EventHandler handler) : base(text, handler)
    {
        ComponentId = componentId;
        Editor = editor;
        // Replaces the base default of Always, so this verb applies only while debugging.
        Scope = DesignerVerbScope.Debug;

    }

    public ComponentIdentity ComponentId { get; }

    public IDebugEditor Editor { get; }

}
