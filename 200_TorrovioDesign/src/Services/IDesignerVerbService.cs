/*
 * Declares verb access for the selected component. Initialize binds a design component and a
 * component, and OnRefresh goes with the Initialized and Refreshed events. Individual verbs are
 * then addressed by an int to get their visibility and text or to invoke them, and a default
 * action can be invoked as well.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows;
using RaltaRix.Design;

namespace Torrovio.Design.Services;

/// <summary>
/// Provides access to Method verbs for the component selected in the property window
/// </summary>
public interface IDesignerVerbService
{
    event EventHandler Initialized;
    event EventHandler Refreshed;

    void Initialize(IDesignComponent designComponent, IComponent component);

    void OnRefresh();

    bool HasVerbs();

    IEnumerable<DesignerVerb> Verbs { get; }

    Visibility GetVerbVisibility(int verb);

    string GetVerbText(int verb);

    void InvokeVerb(int verb);

    void InvokeDefaultAction();
}
