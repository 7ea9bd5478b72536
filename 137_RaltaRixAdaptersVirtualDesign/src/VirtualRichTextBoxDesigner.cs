/*
 * Gives the virtual control designer base the adapters' RichTextBox, selected through the alias,
 * as its control type.
 */
using System;
using RaltaRix.Adapters.Controls;
using RichTextBox = RaltaRix.Adapters.Controls.RichTextBox;

namespace RaltaRix.Adapters.Virtual.Design
{
    public class VirtualRichTextBoxDesigner : VirtualControlDesigner
    {
        public override Type GetControlType()
        {
            return typeof(RichTextBox);
        }
    }
}
