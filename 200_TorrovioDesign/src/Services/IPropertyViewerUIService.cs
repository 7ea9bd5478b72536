/*
 * Declares control of the property viewer: which component is shown and how, a read-write
 * standard-view flag, suspending selection changes, and visibility notices.
 */
using System.ComponentModel;
using System.Windows;

namespace Torrovio.Design.Services;

public interface IPropertyViewerUIService
{
    bool IsStandardView
    {
        get;
        set;
    }

    event VisibilityChangedEventHandler VisibilityChanged;

    void ShowDesignComponent();
    void ShowComponent(IComponent component, string label, bool standardView, bool alphaSort, bool expandFields = true);
    void SetState(bool state);
    /// <summary>
    /// SuspendSelectionChanges and ResumeSelectionChanges form a pair, and
    /// SelectionChangesSuspended reports the current state.
    /// </summary>
    void SuspendSelectionChanges();
    void ResumeSelectionChanges();
    bool SelectionChangesSuspended();
    void NotifyVisibilityChanged(Visibility visibility);
}
