/*
 * Collection editor titled "Control Attributes" whose items cannot be edited and which allows only
 * single selection.
 */
using System;
using RaltaRix.Design;

namespace Torrovio.Xray.Design
{
    public class DisplayAttributeEditor : CustomCollectionEditor
    {
        public DisplayAttributeEditor(System.Type type) : base(type)
        {
            this.AllowItemsEdit = false;
            this.AllowMultiSelect = false;
            this.Text = "Control Attributes";
        }
    }
}
