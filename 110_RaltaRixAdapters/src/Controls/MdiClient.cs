/*
 * Exposes tiling and cascading of MDI children as public control members that forward to an
 * IMdiClientTarget. Each command first obtains the target through VerifyMdiClientTarget, which
 * casts the result of the base VerifyTarget. GetAllowedTargetType names IMdiClientTarget as the
 * accepted target type. The MdiClientTarget property casts ControlTarget without that verification
 * step and is kept out of the designer and serialization.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

using RaltaRix;
using RaltaRix.Adapters.Targets;
using RaltaRix.TypeManagement;

namespace RaltaRix.Adapters.Controls
{
    [ToolboxBitmap(typeof(System.Windows.Forms.MdiClient)), DesignerCategory("Code"),
    ToolboxItem(false)]
    public class MdiClient : Control
    {
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.IgnoreSerialization)]
        public virtual IMdiClientTarget MdiClientTarget
        {
            // With as, this yields null when ControlTarget is null or of another type, instead of
            // throwing.
            get { return ControlTarget as IMdiClientTarget; }
        }

        [MemberVisibility(MemberVisibilityLevel.Public)]
        public virtual void TileChildrenHorizontally()
        {
            IMdiClientTarget mdiClient = VerifyMdiClientTarget();
            mdiClient.TileChildrenHorizontally();
        }

        [MemberVisibility(MemberVisibilityLevel.Public)]
        public virtual void TileChildrenVertically()
        {
            IMdiClientTarget mdiClient = VerifyMdiClientTarget();
            mdiClient.TileChildrenVertically();
        }

        [MemberVisibility(MemberVisibilityLevel.Public)]
        public virtual void CascadeChildren()
        {
            IMdiClientTarget mdiClient = VerifyMdiClientTarget();
            mdiClient.CascadeChildren();
        }

        [MemberVisibility(MemberVisibilityLevel.IgnoreSerialization)]
        public virtual IMdiClientTarget VerifyMdiClientTarget()
        {
            // The as cast returns null rather than throwing when the verified target is not an
            // IMdiClientTarget.
            return VerifyTarget() as IMdiClientTarget;
        }

        protected override System.Type GetAllowedTargetType()
        {
            return typeof(IMdiClientTarget);
        }
    }
}
