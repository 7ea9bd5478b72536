/*
 * Holds per-control event settings for a designer property grid. Only EventsBefore and EventsAfter
 * are shown; the control type, its event table and the adapter flag are hidden from browsing.
 */
using Torrovio.Core.Shared;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Drawing.Design;

namespace RaltaRix.Adapters.Design.Models
{
    public class EventsConfigurationModel
    {
        [Browsable(false)]
        public Type ControlType { get; set; }

        [Browsable(false)]
        public Dictionary<Type, string[]> ControlTypeToEvents { get; set; }

        /// <summary>
        /// Typed as object, so the grid shows and edits it through the converter and editor. Both
        /// are named by assembly-qualified strings and resolved at runtime, with no compile-time
        /// reference.
        /// </summary>
        [TypeConverter("RaltaRix.Adapters.Web.WebBase.HtmlEvent2ListCountConverter, RaltaRix.Adapters.Web.WebBase")]
        [Editor("RaltaRix.Adapters.Web.WebBase.Design.HtmlEvent2ListEditor, RaltaRix.Adapters.Web.WebBase.Design", typeof(UITypeEditor))]
        [DisplayName("Events Before")]
        [Editable(false)]
        [AlwaysShowDropDownEditor]
        public object EventsBefore { get; set; }

        [TypeConverter("RaltaRix.Adapters.Web.WebBase.HtmlEvent2ListCountConverter, RaltaRix.Adapters.Web.WebBase")]
        [Editor("RaltaRix.Adapters.Web.WebBase.Design.HtmlEvent2ListEditor, RaltaRix.Adapters.Web.WebBase.Design", typeof(UITypeEditor))]
        [DisplayName("Events After")]
        [Editable(false)]
        [AlwaysShowDropDownEditor]
        public object EventsAfter { get; set; }

        [Browsable(false)]
        public bool IsFromAdapter { get; set; }
    }
}
