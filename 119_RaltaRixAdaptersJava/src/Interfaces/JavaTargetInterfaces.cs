using System;

namespace RaltaRix.Adapters.Java.Interfaces
{
    /// <summary>
    /// A Swing JEditorPane target: its source and links.
    /// </summary>
    public interface IJavaJEditorPaneTarget
    {
        string Source { get; }
        string[] Links { get; }
        void ClickLink(int index);
        void ClickLink(string text);
        event EventHandler PageLoaded;
    }

    /// <summary>
    /// An SWT ExpandBar target: its items, expanded and collapsed by index.
    /// </summary>
    public interface IJavaSWTExpandBarTarget
    {
        string[] Items { get; }
        void CollapseItem(int index);
        void ExpandItem(int index);
        string GetItemText(int index);
        bool IsItemExpanded(int index);
    }

    /// <summary>
    /// A JavaFX WebView target: its document, URL and scripts.
    /// </summary>
    public interface IJavaWebViewTarget
    {
        string Source { get; }
        string URL { get; }
        string ExecuteScript(string javascript);
    }

    /// <summary>
    /// A label target holding links.
    /// </summary>
    public interface ILinkLabelTarget
    {
        void PerformLinkClick(string link);
        event LinkLabelTargetEventHandler LinkClick;
    }

    public delegate void LinkLabelTargetEventHandler(object sender, LinkClickEventArgs args);
}
