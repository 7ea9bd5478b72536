/*
 * Key subclass holding one string value, set through the constructor or through the Value
 * property.
 */
using RaltaRix.ApplicationFramework;
using RaltaRix.TypeManagement;
using RaltaRix.Design;
using Newtonsoft.Json;

namespace RaltaRix.Adapters
{
    public class SimpleKey : Key
    {
        private string mValue;

        public SimpleKey()
        { }

        public SimpleKey(string value)
        {
            mValue = value;
        }

        public string Value
        {
            get { return mValue; }
            set { mValue = value; }
        }
    }
}
