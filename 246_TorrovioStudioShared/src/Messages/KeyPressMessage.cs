/*
 * Immutable message carrying one WPF Key value, fixed when it is constructed.
 */
using System.Windows.Input;

namespace Torrovio.Studio.Shared.Messages
{
    public class KeyPressMessage
    {
        public KeyPressMessage(Key key)
        {
            Key = key;
        }

        #region Properties

        public Key Key { get; }
        #endregion
    }
}
