/*
 * Stores values set through dynamic member syntax in a dictionary. Assigning obj.Name adds or
 * overwrites that entry, and reading obj.Name returns it; reading a name that was never set fails
 * the dynamic binding because TryGetMember returns false. Both enumerators walk the stored name
 * and value pairs.
 */
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using Torrovio.Remoting.ExpressTranslators;

namespace RaltaRix.ExpressTranslators
{
    [System.Serializable]
    public class DynamicStruct : DynamicObject, IDynamicStruct, IEnumerable<KeyValuePair<string, object>>
    {
        readonly Dictionary<string, object> mKeyValues = new Dictionary<string, object>();

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            return mKeyValues.TryGetValue(binder.Name, out result);
        }

        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            mKeyValues[binder.Name] = value;
            return true;
        }

        IEnumerator<KeyValuePair<string, object>> IEnumerable<KeyValuePair<string, object>>.GetEnumerator()
        {
            return mKeyValues.GetEnumerator();
        }

        public IEnumerator GetEnumerator()
        {
            return mKeyValues.GetEnumerator();
        }
    }
}
