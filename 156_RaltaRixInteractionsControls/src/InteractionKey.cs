/*
 * A Key subclass with a settable string Value, filled in by the constructor that takes a value.
 */
using RaltaRix.Design;

namespace RaltaRix.Interactions.Controls
{
    public class InteractionKey : Key
    {
        #region CONSTRUCTORS
        public InteractionKey()
            : base() { }

        public InteractionKey(string value)
            : this()
        {
            this.Value = value;
        }
        #endregion

        public string Value { get; set; }
    }
}
