/*
 * A property attribute that holds a context property name, so a property can be matched under a
 * name other than its own.
 */
using System;

namespace Torrovio.RaltaRix.Citrix
{
    [AttributeUsage(AttributeTargets.Property)]
    public class MatchContextPropertyAttribute : Attribute
    {
        public string ContextPropertyName { get; }

        public MatchContextPropertyAttribute(string contextPropertyName)
        {
            ContextPropertyName = contextPropertyName;
        }
    }
}
