using System;

namespace RaltaRix.Adapters.Targets
{
    /// <summary>
    /// The new text of a status bar panel and the index of that panel.
    /// </summary>
    public class PanelTextEventArgs : EventArgs
    {
        public PanelTextEventArgs(string text, int panelIndex)
        {
            Text = text;
            PanelIndex = panelIndex;
        }

        public string Text { get; }

        public int PanelIndex { get; }
    }
}
