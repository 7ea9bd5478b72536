using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Drawing.Design;
using Torrovio.RaltaRix.Applications.Models;

namespace Torrovio.Applications.Design.Models
{
    /// <summary>
    /// Model class that holds information about the events configuration
    /// used by the optimized events functionality.
    /// </summary>
    public class EventsConfigurationModel : IEventsConfigurationModel
    {
        /// <summary>
        /// The control that is being hovered over
        /// </summary>
        // This property is here only to satisfy the interface implementation.
        // It is actually not needed in this class. The real definition of the 
        // property is in the OptimizedEventsPropertyRegistrar and is overriden by
        // it.
        [Browsable(false)]
        public Type ControlType { get; set; }

        /// <summary>
        /// List of events by adapter type for optimized events
        /// </summary>
        [Browsable(false)]
        // This property is here only to satisfy the interface implementation.
        // It is actually not needed in this class. The real definition of the 
        // property is in the OptimizedEventsPropertyRegistrar and is overriden by
        // it.
        public Dictionary<Type, string[]> AdapterEvents { get; set; }

        /// <summary>
        /// Events before
        /// This property needs to be of type object for us to apply the TypeConvertor and UITypeEditor makes the folow connverstion
        /// easier once the property changes the value
        /// </summary>
        [TypeConverter("RaltaRix.Adapters.Web.WebBase.HtmlEvent2ListCountConverter, RaltaRix.Adapters.Web.WebBase")]
        [Editor("RaltaRix.Adapters.Web.WebBase.Design.HtmlEvent2ListEditor, RaltaRix.Adapters.Web.WebBase.Design", typeof(UITypeEditor))]
        [Category("HTML Events")]
        [DisplayName("Events Before")]
        [Editable(false)]
        public object EventsBefore { get; set; }

        /// <summary>
        /// Events after
        /// This property needs to be of type object for us to apply the TypeConvertor and UITypeEditor makes the folow connverstion
        /// easier once the property changes the value
        /// </summary>
        [TypeConverter("RaltaRix.Adapters.Web.WebBase.HtmlEvent2ListCountConverter, RaltaRix.Adapters.Web.WebBase")]
        [Editor("RaltaRix.Adapters.Web.WebBase.Design.HtmlEvent2ListEditor, RaltaRix.Adapters.Web.WebBase.Design", typeof(UITypeEditor))]
        [Category("HTML Events")]
        [DisplayName("Events After")]
        [Editable(false)]
        public object EventsAfter { get; set; }

        /// <summary>
        /// This property informs where the are events coming from. Manual from the usesr or from an adapter.
        /// </summary>
        [Browsable(false)]
        // This property is here only to satisfy the interface implementation.
        // It is actually not needed in this class. The real definition of the 
        // property is in the OptimizedEventsPropertyRegistrar and is overriden by
        // it.
        public bool IsFromAdapter { get; set; }
    }
}
