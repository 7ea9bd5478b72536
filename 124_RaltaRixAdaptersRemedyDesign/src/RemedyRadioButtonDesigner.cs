/*
 * Reports RemedyRadioButton as its control type on top of VirtualControlDesigner and changes how
 * new instances are named.
 */
using System;
using RaltaRix.Adapters.Controls;
using RaltaRix.Adapters.Remedy.Controls;
using RaltaRix.Adapters.Virtual.Design;

namespace RaltaRix.Adapters.Remedy.Design
{
    public class RemedyRadioButtonDesigner : VirtualControlDesigner
    {
        public override Type GetControlType()
        {
            return typeof(RemedyRadioButton);
        }

        /// <summary>
        /// The name is made inside the designer host's container with RadioButton, not
        /// RemedyRadioButton, as the type, so NamingService names these the same way it names
        /// RadioButton.
        /// </summary>
        protected override string CreateUniqueName(string baseName)
        {
            return NamingService.CreateName(
                DesignerHost.Container, baseName, typeof(RadioButton));    
        }
    }
}
