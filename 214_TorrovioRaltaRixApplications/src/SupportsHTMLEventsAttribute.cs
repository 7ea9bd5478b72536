/*
 * A marker attribute with no data, placed on methods and properties to flag support for HTML
 * events.
 */
using System;

namespace Torrovio.RaltaRix.Applications
{

    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)]
    public class SupportsHTMLEventsAttribute : Attribute
    {

        public SupportsHTMLEventsAttribute()
        {
          
        }

    }
}
