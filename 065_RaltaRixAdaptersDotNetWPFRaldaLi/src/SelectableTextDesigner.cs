/*
 * Mirrors the grid designer, naming SelectableText through the single GetControlType override on
 * FrameworkElementDesigner.
 */
using System;
using RaltaRix.Adapters.DotNet.WPF.Design;
using RaltaRix.Adapters.DotNet.WPF.RaldaLin.Controls;

namespace RaltaRix.Adapters.DotNet.WPF.RaldaLin.Design;

/// <summary>
/// Design-time support for <see cref="SelectableText"/>.
/// </summary>
public class SelectableTextDesigner : FrameworkElementDesigner
{
    /// <summary>
    /// Reports the type of the design-time control.
    /// </summary>
    public override Type GetControlType()
    {
        // Resolved at compile time; the same Type is returned on every call.
        return typeof(SelectableText);
    }
}
