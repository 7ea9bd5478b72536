using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using RaltaRix.Diagnostics;
using Design = RaltaRix.Design;
using RaltaRix.Adapters.Targets;
using RaltaRix.Adapters.Web.WebBase.IHtmlTargets;
using RaltaRix.Adapters.Windows;
using RaltaRix.Automation;
using RaltaRix.TypeManagement;
using RaltaRix.Utility;

namespace RaltaRix.Adapters.Web.WebBase.Controls
{
    // Work item 11877: Allow setting of onfocus, onchanged, etc. events for an HTML object.

    /// <summary>
    /// Provides an abstract base class that can be used to represent an HTML input which contains settable HtmlEvents.
    /// </summary>
    /// <example>
    /// C# sample code that shows how to use HtmlEvents:
    /// <code lang="C#">
    /// // set the event list to be fired before any interaction with the streetName input
    /// streetName.EventsBefore.Add(HtmlEvent2List.Values.OnFocus);
    /// </code>
    /// </example>
    public abstract class HtmlEventInputControl : Input, IHtmlEvent2
    {
        /// <summary>
        /// Fired to before interacting with this object.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [MemberVisibility(MemberVisibilityLevel.Required)]
        public HtmlEvent2List EventsBefore { get; set; }

        /// <summary>
        /// Get or set list of events to be fired after interacting with this object.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [MemberVisibility(MemberVisibilityLevel.Required)]
        public HtmlEvent2List EventsAfter { get; set; }

        /// <summary>
        /// Maps a control type to a two-item array: index 0 holds the before-events string and
        /// index 1 the after-events string.
        /// </summary>
        private Dictionary<Type, string[]> mHtmlEvents;
        /// <summary>
        /// Get or set the HtmlEvents that are fired in BeforeInteraction and AfterInteraction.
        /// </summary>
        /// <example>
        /// C# sample code that shows how to use HTMLEvents:
        /// <code lang="C#">
        /// webbrowser.HTMLEvents.Add(typeof(Frame), new string[] { "onload", "" });
        /// </code>
        /// </example>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Required)]
        [Category("HTML Events")]
        [Editor("RaltaRix.Adapters.Web.WebBase.Design.EventsConfigurationEditor, RaltaRix.Adapters.Web.WebBase.Design", typeof(UITypeEditor))]
        [Description("Sets the list of events that are fired before and after a control that supports html events is used in an automation")]
        public Dictionary<Type, string[]> HTMLEvents
        {
            get
            {
                // Built lazily on first read, with a single entry keyed by the runtime type. A
                // list that is not set stays null in the array; with neither list set the result
                // is { GetType(): [null, null] }. Once built, later changes to EventsBefore or
                // EventsAfter are not copied into it.
                if (mHtmlEvents == null)
                    mHtmlEvents = new Dictionary<Type, string[]>
              {
                  {
                      GetType(),
                      // Build an empty event list when the automation was created by raltarix
                      new[] { EventsBefore?.ToString(), EventsAfter?.ToString() }
                  }
              };
                return mHtmlEvents;
            }
            set
            {
                // The assigned dictionary must hold an entry for GetType() with at least two
                // items. Entries for other types are kept but never read here.
                mHtmlEvents = value;
                // A null string clears the list, so GetHtmlEvents falls back to defaults. Any
                // other string, including an empty one, is parsed by CreateFromString.
                if (value[GetType()][0] == null)
                    EventsBefore = null;
                else
                    EventsBefore = HtmlEvent2List.CreateFromString(value[GetType()][0]);

                if (value[GetType()][1] == null)
                    EventsAfter = null;
                else
                    EventsAfter = HtmlEvent2List.CreateFromString(value[GetType()][1]);
            }
        }

        [MemberVisibility(MemberVisibilityLevel.Required)]
        public void GetHtmlEvents(out string eventsBefore, out string eventsAfter, string memberName)
        {
            // The Adapter is expected to implement IWindowsAdapter. The cast result is used
            // without a null check.
            IWindowsAdapter adapter = Adapter as IWindowsAdapter;

            string[] defaultHtmlEvents = null;
            // Default sources in order: with no adapter table, the named global defaults; with a
            // table that lacks this type, two nulls parsed by CreateFromString.
            if (adapter.HTMLEvents == null)
                defaultHtmlEvents = new[]
                {
                    HtmlEvent2List.GetDefault("eventsBefore"),
                    HtmlEvent2List.GetDefault("eventsAfter")
                };
            else
                if (!adapter.HTMLEvents.TryGetValue(GetType(), out defaultHtmlEvents))
                    defaultHtmlEvents = new string[2];

            // A null list means "use the defaults", while an empty list means "fire nothing" and
            // yields an empty string. The two must stay distinct.
            if (EventsBefore == null)
                eventsBefore = HtmlEvent2List.CreateFromString(defaultHtmlEvents[0]).ToFormattedString();
            else if (EventsBefore.Count == 0)
                eventsBefore = string.Empty;
            else
                eventsBefore = EventsBefore.ToFormattedString();

            if (EventsAfter == null)
                eventsAfter = HtmlEvent2List.CreateFromString(defaultHtmlEvents[1]).ToFormattedString();
            else if (EventsAfter.Count == 0)
                eventsAfter = string.Empty;
            else
                eventsAfter = EventsAfter.ToFormattedString();

            // Traces the resolved strings under the calling member's name, after defaults have
            // been applied.
            Diagnostic.TraceVerbose(TraceCategory.WEB, this, memberName + ": EventsBefore = " + eventsBefore + " ");
            Diagnostic.TraceVerbose(TraceCategory.WEB, this, memberName + ": EventsAfter = " + eventsAfter + " ");
        }
    }
}
