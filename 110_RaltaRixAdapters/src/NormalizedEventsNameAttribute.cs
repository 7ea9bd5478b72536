/*
 * Interface attribute that records a normalized events name, supplied at construction and read
 * back unchanged.
 */
using System;

namespace RaltaRix.Adapters
{
    [AttributeUsage(AttributeTargets.Interface)]
    public class NormalizedEventsNameAttribute : Attribute
    {
        private readonly string mName;

        public NormalizedEventsNameAttribute(string name)
        {
            this.mName = name;
        }

        public string NormalizedEventsName
        {
            get
            {
                return mName;
            }
        }
    }
}
