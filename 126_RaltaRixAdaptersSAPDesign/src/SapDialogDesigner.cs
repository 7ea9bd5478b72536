/*
 * Builds a dialog's control target list by taking the base designer's targets and appending the
 * native child targets of a SapDialogTarget. If the target is some other kind or has no native
 * children, the base list is returned as it is, so base targets always come first.
 */
namespace RaltaRix.Adapters.SAP.Design
{
    public class SapDialogDesigner : RaltaRix.Adapters.Virtual.Design.VirtualControlContainerWindowDesigner
    {
        protected override System.Collections.Generic.IList<RaltaRix.Adapters.Targets.IBasicControlTarget> GetControlTargets()
        {
            System.Collections.Generic.IList<RaltaRix.Adapters.Targets.IBasicControlTarget> targets = base.GetControlTargets();
            RaltaRix.Adapters.SAP.Targets.SapDialogTarget dialogTarget = this.Target as RaltaRix.Adapters.SAP.Targets.SapDialogTarget;
            if (dialogTarget != null)
            {
                System.Collections.Generic.IList<RaltaRix.Adapters.Targets.IBasicControlTarget> nativeChildTargets = dialogTarget.NativeChildTargets;
                if (nativeChildTargets != null)
                {
                    // Concat followed by ToList builds a new list, so the list returned by the
                    // base method is not modified.
                    targets = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Concat(targets, nativeChildTargets));
                }
            }
            return targets;
        }
        public SapDialogDesigner() { }
    }
}
