/*
 * Reports RemedyStaticBox as its control type; all other behaviour is inherited unchanged from
 * VirtualButtonDesigner.
 */
using System;
using RaltaRix.Adapters.Remedy.Controls;
using RaltaRix.Adapters.Virtual.Design;

namespace RaltaRix.Adapters.Remedy.Design
{
    public class RemedyStaticBoxDesigner : VirtualButtonDesigner
    {
        public override Type GetControlType()
        {
            return typeof(RemedyStaticBox);
        }
    }
}
