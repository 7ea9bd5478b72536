/*
 * Wraps an array of Windows Forms Keys values in a component so that a custom editor can edit it
 * and the designer can serialize it.
 */
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;

namespace RaltaRix.Controls
{
    /// <summary>
    /// Provides array of keys enumeration.
    /// </summary>
    [ToolboxItem(false)]
    public class KeysEnumerationArray : Component
    {
        /// <summary>
        /// Starts as an empty array rather than null; the setter stores whatever it is given, null
        /// included, without copying.
        /// </summary>
        private Keys[] keys = new Keys[] { };

        /// <summary>
        /// Gets or sets array of keys enumeration.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Browsable(true)]
        [Editor("RaltaRix.Controls.Design.KeysEnumerationArrayEditor, RaltaRix.Controls.Design", typeof(UITypeEditor))]
        public Keys[] Keys
        {
            get { return keys; }
            set { keys = value; }
        }

    }
}
