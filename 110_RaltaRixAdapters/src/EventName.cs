/*
 * Wraps an event name string, with a type converter and an ordering based on that string.
 */
using System;
using System.ComponentModel;

namespace RaltaRix.Adapters
{
    [TypeConverter(typeof(EventNameConverter))]
    public class EventName : IComparable
    {
        private string mValue;

        public EventName(string value)
        {
            mValue = value;
        }

        public string Value
        {
            get { return mValue; }
            set { mValue = value; }
        }

        #region IComparable Members

        public int CompareTo(object obj)
        {
            if (obj is EventName)
            {
                // Uses string.CompareTo, which is culture-sensitive, so an EventName orders
                // against another EventName or a plain string by its text; null or any other type
                // throws BaseApplicationException.
                return this.Value.CompareTo(((EventName)obj).Value);
            }
            else if (obj is string)
            {
                return this.Value.CompareTo((string)obj);
            }
            else
            {
                throw new Torrovio.Exceptions.BaseApplicationException("Cannot compare to an object that is not an EventName or a string");
            }
        }

        #endregion
    }
}
