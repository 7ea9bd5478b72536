/*
 * Reports RemedyBannerButton as its control type; all other design-time behaviour is inherited
 * unchanged from VirtualButtonDesigner.
 */
using System;
using RaltaRix.Adapters.Remedy.Controls;
using RaltaRix.Adapters.Virtual.Design;

namespace RaltaRix.Adapters.Remedy.Design
{
    public class RemedyBannerButtonDesigner : VirtualButtonDesigner
    {
        public override Type GetControlType()
        {
            return typeof(RemedyBannerButton);
        }
    }
}
