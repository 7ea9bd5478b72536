/*
 * Turns child windows whose class name matches GridList, ignoring case, into GridListTarget
 * instances built by the target container and bound to the window's handle; every other request
 * yields null.
 */
using RaltaRix.Adapters.Garvidor.Targets;
using RaltaRix.Adapters.Windows;
using RaltaRix.Diagnostics;
using RaltaRix.TypeManagement;
using System;


#nullable enable
namespace RaltaRix.Adapters.Garvidor;

[TargetFactory("Garvidor DamagePage Factory", "DamagePage.ocx")]
public class DamagePageFactory : WindowsTargetFactory
{
    private const string GRIDLIST_CLASS = "GridList";

    [MemberVisibility(MemberVisibilityLevel.Internal)]
    public override ITarget? CreateTarget(Type targetType, ITarget defaultTarget)
    {
        // Only an IWindow request whose default target is a child window qualifies; top-level
        // windows and other target types fall through.
        if (targetType == typeof(IWindow) && defaultTarget is IWindow window && window.WindowType == WindowType.Child)
        {
            string windowClassName = window.WindowClassName;
            if (windowClassName != null && windowClassName != string.Empty && windowClassName.Equals(GRIDLIST_CLASS, StringComparison.InvariantCultureIgnoreCase))
            {
                Diagnostic.TraceInfo(TraceCategory.ADAPTERS, $"{this.GetType().Name}.CreateTarget(), Creating GridListTarget for {(int) window.Handle:X8}, [{windowClassName}]");
                // The container creates the instance, then Initialize attaches it to the existing
                // handle before it is returned.
                GridListTarget instance = (GridListTarget) this.TargetContainer.CreateTarget(typeof (GridListTarget));
                ((Window) instance).Initialize(window.Handle);
                return instance;
            }
        }
        return null;
    }
}
