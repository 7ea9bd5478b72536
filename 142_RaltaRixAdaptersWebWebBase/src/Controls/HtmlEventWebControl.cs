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
    /// Provides an abstract base class that can be used to represent a control that supports Support HtmlEvents, such as onfocus and onchanged.
    /// </summary>
    /// <example>
    /// C# sample that removes focus from the InventorySearch webbutton with  htmlsource attribute id = "button1" 
    /// using Html events;
    /// 
    /// <code lang="c#">
	/// buttons.EventsBefore = Values.OnFocus; 
    /// button1.Click();
    /// buttons.EventsAfter = Values.OnBlur; //restores the Html events before and after the automation.
    /// </code>
    /// </example>
    public abstract class HtmlEventWebControl : WebControl, IHtmlEvent2
    {

        /// <summary>
        /// Get or set the list of events that are fired before interacting with a control.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [MemberVisibility(MemberVisibilityLevel.Required)]
        public HtmlEvent2List EventsBefore { get; set; }


        /// <summary>
        /// Get or set the list of events that are fired after interacting with a control.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [MemberVisibility(MemberVisibilityLevel.Required)]
        public HtmlEvent2List EventsAfter { get; set; }

        /// <summary>
        /// Maps a control type to a pair of event strings: element 0 fires before an interaction
        /// and element 1 fires after it.
        /// </summary>
        private Dictionary<Type, string[]> mHtmlEvents;

        /// <summary>
        /// Get or set the HtmlEvents that are fired in BeforeInteraction and AfterInteraction.
        /// <example>
        /// C# sample that removes focus from the InventorySearch webbutton with  htmlsource attribute id = "auctionButton" 
        /// using Html events;
        /// 
        /// <code lang="c#">
        /// webbrowser.HTMLEvents.Add(typeof(Frame), new string[] { "onload", "" });
        /// </code>
        /// </example>
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Required)]
        [Category("HTML Events")]
        [Editor("RaltaRix.Adapters.Web.WebBase.Design.EventsConfigurationEditor, RaltaRix.Adapters.Web.WebBase.Design", typeof(UITypeEditor))]
        [Description("Sets the list of events that are fired before and after a control that supports html events is used in an automation")]
        public Dictionary<Type, string[]> HTMLEvents
        {
            get
            {
                // Created on the first read only. It holds one entry for the runtime type, filled
                // from the current lists, with null where a list is unset, for example [null,
                // "onblur"]. Later edits to the lists are not reflected.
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
                // The value must contain GetType() with at least two elements. Other types'
                // entries are stored but ignored by this setter.
                mHtmlEvents = value;
                // A null item resets the list to null, so defaults are used at run time. A
                // non-null item is parsed into a new list, replacing the old one.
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
            // This step requires the Adapter to be an IWindowsAdapter, because the result is
            // dereferenced directly.
            IWindowsAdapter adapter = Adapter as IWindowsAdapter;

            string[] defaultHtmlEvents = null;
            // Without an adapter table, the named global defaults apply. When the table has no
            // entry for this type, both defaults are null and are still passed to
            // CreateFromString.
            if (adapter.HTMLEvents == null)
                defaultHtmlEvents = new[]
                {
                    HtmlEvent2List.GetDefault("eventsBefore"),
                    HtmlEvent2List.GetDefault("eventsAfter")
                };
            else
                if (!adapter.HTMLEvents.TryGetValue(GetType(), out defaultHtmlEvents))
                    defaultHtmlEvents = new string[2];

            // Three cases: a null list takes the default, an empty list gives an empty string so
            // no events fire, and otherwise the list's own formatted text is used.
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

            // Logs the final strings, with defaults already resolved, prefixed by the calling
            // member's name.
            Diagnostic.TraceVerbose(TraceCategory.WEB, this, memberName + ": EventsBefore = " + eventsBefore + " ");
            Diagnostic.TraceVerbose(TraceCategory.WEB, this, memberName + ": EventsAfter = " + eventsAfter + " ");
        }

        /// <summary>Throws when either list of events to fire before and after an interaction is missing.</summary>
        protected static void NullCheckHtmlEventLists(HtmlEvent2List eventsBefore, HtmlEvent2List eventsAfter)
        {
            if (eventsBefore == null) throw new ArgumentNullException(nameof(eventsBefore));
            if (eventsAfter == null) throw new ArgumentNullException(nameof(eventsAfter));
        }
    }
}
