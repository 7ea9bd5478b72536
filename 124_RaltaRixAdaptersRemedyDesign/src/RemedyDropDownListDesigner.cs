/*
 * Reports RemedyDropDownList as its control type; everything else is inherited unchanged from
 * VirtualComboBoxDesigner.
 */
using System;
using RaltaRix.Adapters.Remedy.Controls;
using RaltaRix.Adapters.Virtual.Design;

namespace RaltaRix.Adapters.Remedy.Design
{
    public class RemedyDropDownListDesigner : VirtualComboBoxDesigner
    {
        public override Type GetControlType()
        {
            return typeof(RemedyDropDownList);
        }
    }
}
