/*
 * Holds one JSON key path together with a display name. Setting Key also overwrites Name, so the
 * two stay equal until Name is set on its own.
 */
using System.ComponentModel;

namespace RaltaRix.Controls
{
    /// <summary>
    /// Object representing a key value pair in a JSON object.
    /// </summary>
    public class JSONKey
    {
            private const string DEFAULT_NAME = "New Key";
            private string mDisplayName = "New Key";
            private string mKeyName = string.Empty;
            [Browsable(false)]
            public string Name
            {
                get
                {
                    return mDisplayName;
                }
                set
                {
                    mDisplayName = value;
                }
            }
            public string Key
            {
                get
                {
                    return mKeyName;
                }
                set
                {
                    mKeyName = value;
                    // Any display name set earlier is replaced whenever Key is assigned.
                    Name = value;
                }
            }
            public object Clone()
            {
                JSONKey key = new JSONKey();
                key.Key = Key;
                // Key's setter has already copied the key into Name, so this applies only to a
                // null or empty key; a key of "" gives a clone named "New Key".
                if (string.IsNullOrEmpty(key.Name))
                {
                    key.Name = DEFAULT_NAME;
                }
                return key;
            }
        }
}
