/*
 * Attribute for fields that supplies a name; the constructor rejects null with
 * ArgumentNullException but accepts an empty name.
 */
using System;

namespace RaltaRix.Adapters
{
    [AttributeUsage(AttributeTargets.Field)]
    public class EventNameAttribute : Attribute
    {
        private string mName;

        public EventNameAttribute(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException(nameof(name), "Name cannot be null.");
            }

            mName = name;
        }

        public string Name
        {
            get { return mName; }
        }
    }
}
