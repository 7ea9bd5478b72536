using System;
using System.ComponentModel;
using System.Collections.Generic;

using RaltaRix.Adapters.MatchRules;
using RaltaRix.Adapters.Targets;
using RaltaRix.Adapters.Windows.Targets;
using RaltaRix.Diagnostics;

namespace RaltaRix.Adapters.Windows.MatchRules
{
    /// <summary>
    /// Matches a window by the text of a label placed next to it.
    /// </summary>
    [MatchRuleAttribute(typeof(IWindow), MatchRuleAllow.Default, null, true, false)]
    [Description("Control Label Match Rule")]
    [ToolboxItem(false), DesignerCategory("Code")]
    public class LabelMatchRule : WindowMatchRule
    {
        #region Fields

        private string mLabel;
        private LocationMode mLocation;
        private int mTolerance = DEFAULT_TOLERANCE;

        private bool mLabelsOnly = true;

        private const int DEFAULT_TOLERANCE = 20;
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the text of the label to match
        /// </summary>
        [Description("The text of the label to match.")]
        public string Text
        {
            get { return mLabel; }
            set { mLabel = value; }
        }

        /// <summary>
        /// Gets or sets the location of the label to match, relative to the control
        /// </summary>
        [Description("The location of the label to match, relative to the control.")]
        public LocationMode Location
        {
            get { return mLocation; }
            set { mLocation = value; }
        }

        /// <summary>
        /// Gets or sets the distance, in pixels, to search for a label.
        /// </summary>
        [Description("The distance, in pixels, to search for a label.")]
        public int Tolerance
        {
            get { return mTolerance; }
            set { mTolerance = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [label only]. If true, only labels will be searched.
        /// </summary>
        [Description("If true, only labels will be searched. Otherwise all controls will be searched.")]
        public bool SearchLabelsOnly
        {
            get { return mLabelsOnly; }
            set { mLabelsOnly = value; }
        }
        #endregion

        #region Initialize

        /// <summary>
        /// Initializes the specified window.
        /// </summary>
        /// <param name="window">The window.</param>
        public override void Initialize(IWindow window)
        {
            Text = GetBestFitLabel(window, Location, SearchLabelsOnly);
            if (string.IsNullOrEmpty(Text))
            {
                Location = LocationMode.Above;
                Text = GetBestFitLabel(window, Location, SearchLabelsOnly);
            }
            if (string.IsNullOrEmpty(Text))
            {
                Location = LocationMode.Right;
                Text = GetBestFitLabel(window, Location, SearchLabelsOnly);
            }
            if (string.IsNullOrEmpty(Text))
            {
                Location = LocationMode.Below;
                Text = GetBestFitLabel(window, Location, SearchLabelsOnly);
            }
            if (string.IsNullOrEmpty(Text))
            {
                Location = LocationMode.Left;
            }
        }

        /// <summary>
        /// Checks that the <see cref="IWindow"/> object conforms with the MatchRule
        /// </summary>
        /// <param name="window">The <see cref="IWindow"/> object</param>
        /// <returns>Returns true if conformance</returns>
        public override bool IsMatch(IWindow window)
        {
            IWindow[] labels = GetLabels(window, Location, SearchLabelsOnly);
            foreach (IWindow label in labels)
            {
                if (label.Text == Text)
                    return true;
            }
            return false;
        }
        #endregion

        #region Private Methods
        private string GetBestFitLabel(IWindow window, LocationMode mode, bool searchLabelsOnly)
        {
            IWindow[] labels = GetLabels(window, mode, searchLabelsOnly);
            if (labels.Length != 0)
            {
                foreach (IWindow label in labels)
                {
                    if (!string.IsNullOrEmpty(label.Text))
                        return label.Text;
                }
            }
            return null;
        }

        private IWindow[] GetLabels(IWindow window, LocationMode mode, bool searchLabelsOnly)
        {
            List<IWindow> labels = new List<IWindow>();

            IWindow parent = window.Parent;
            if (parent != null)
            {
                foreach (IWindow sibling in parent.Windows)
                {
                    if (sibling != window)
                    {
                        if (sibling is global::RaltaRix.Adapters.Windows.Targets.Label || !searchLabelsOnly)
                        {
                            switch (mode)
                            {
                                case LocationMode.Left:
                                    if (Math.Abs(window.Left - sibling.Right) < Tolerance && window.Top < sibling.Bottom && window.Bottom > sibling.Top)
                                        labels.Add(sibling);
                                    break;
                                case LocationMode.Above:
                                    if (Math.Abs(window.Top - sibling.Bottom) < Tolerance && window.Left < sibling.Right && window.Right > sibling.Left)
                                        labels.Add(sibling);
                                    break;
                                case LocationMode.Below:
                                    if (Math.Abs(sibling.Top - window.Bottom) < Tolerance && window.Left < sibling.Right && window.Right > sibling.Left)
                                        labels.Add(sibling);
                                    break;
                                case LocationMode.Right:
                                    if (Math.Abs(sibling.Left - window.Right) < Tolerance && window.Top < sibling.Bottom && window.Bottom > sibling.Top)
                                        labels.Add(sibling);
                                    break;
                            }
                        }
                    }
                }
            }
            return labels.ToArray();
        }

        #endregion
        /// <summary>
        /// Indicates a relative location for the label.
        /// </summary>
        /// <overview>
        /// Left - searches to the left of the control
        /// Above - searches above the control
        /// Below - searches below the control
        /// Right - searches to the right of the control
        /// </overview>
        public enum LocationMode
        {
            /// <summary>
            /// Searches to the left of the control.
            /// </summary>
            Left,
            /// <summary>
            /// Searches above the control.
            /// </summary>
            Above,
            /// <summary>
            /// Searches below the control.
            /// </summary>
            Below,
            /// <summary>
            /// Searches to the right of the control.
            /// </summary>
            Right
        };
    }
}
