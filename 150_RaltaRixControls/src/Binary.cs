/*
 * Holds a single bool that steps can read, set or invert; Flip toggles it and returns the new
 * state.
 */
using System.ComponentModel;

namespace RaltaRix.Controls
{
    [ToolboxItem(false)]
    public class Binary : Component
    {
        private bool mValue;

        public bool Value
        {
            get { return mValue; }
            set { mValue = value; }
        }

        public Binary()
        {
        }

        public bool Flip()
        {
            mValue = !mValue;
            return mValue;
        }
    }
}
