/*
 * Provides design-time support for a RENDABEXTreeListTarget, presented as a TreeView. Initialize
 * must run first: it casts the component to that target type, keeps it in a field, and rejects any
 * other component before the base initialisation runs. Later calls read that field to derive a
 * unique name, preferring Name, then Text, then the base default. Match rules are created
 * separately from the match control's own target: a RENDABEX control-name rule is tried first,
 * with a class/name rule as the fallback.
 */
using RaltaRix.Adapters.Controls;
using RaltaRix.Adapters.Windows.Design;
using RaltaRix.Adapters.Design;
using System.ComponentModel;
using Torrovio.Exceptions;

namespace RaltaRix.Adapters.RENDABEX.Design {
    class RENDABEXTreeListDesigner: WindowDesigner {

        //	Store a reference to the VirtualControl being designed.
        private RaltaRix.Adapters.RENDABEX.Targets.RENDABEXTreeListTarget mVirtualControl;

        //	Return the control type this adapter extends.
        public override System.Type GetControlType() {

            // The VirtualControl Target maps to the TreeView control...
            return typeof(TreeView);
        }

        //	Store a reference to the component that this designer modifies.
        public RaltaRix.Adapters.RENDABEX.Targets.RENDABEXTreeListTarget VirtualControl {

            get {
                // Holds null until Initialize accepts a component; there is no setter, so
                // Initialize is the only place the value changes.
                return this.mVirtualControl;
            }
        }

        protected override string CreateUniqueName() {
            // Name is read through the Target type, so a Name such as "tree1" becomes the seed
            // passed to CreateUniqueName(string).
            string nResult = ((Target)this.VirtualControl).Name;
            // A null Name and an empty Name are treated alike, and both fall through to the Text
            // check.
            if((nResult != null && nResult.Length != 0)) {
                return this.CreateUniqueName(nResult);
            }
            nResult = ((Target)this.VirtualControl).Text;
            if((nResult != null
                        && nResult.Length != 0)) {
                return this.CreateUniqueName(((Target)this.VirtualControl).Text);
            }
            // Reached only when Name and Text are both null or empty.
            return base.CreateUniqueName();
        }

        /// <summary>
        /// Store the RENDABEXTreeListTarget component being designed.
        /// </summary>
        /// <param name="component">The component.</param>
        public override void Initialize(IComponent component) {
            // The as cast yields null both for a null component and for a component of any other
            // type, so both cases end in the exception below.
            this.mVirtualControl = component as RaltaRix.Adapters.RENDABEX.Targets.RENDABEXTreeListTarget;
            if((this.mVirtualControl == null)) {
                throw new BaseApplicationException("Component is not a RENDABEXTreeListTarget control.");
            }
            // Base initialisation runs only after the field is set and checked, because the throw
            // above leaves before it.
            base.Initialize(component);
        }

        #region MatchRule Creation

        ///	<summary>
        ///	Create match rules for the specified control and TargetProvider.
        ///	</summary>
        ///	<param name="control">Control being configured.</param>
        ///	<param name="provider">TargetProvider containing Target being configured.</param>
        ///	<param name="matchRuleOption">MatchRuleOption indicating what rules to create.</param>
        ///	<returns>True if rules were successfully created, or False</returns>
        ///	<remarks>Called immediately after the MatchControl and TargetProvider have been created.</remarks>
        public override bool CreateControlMatchRules(IMatchControl control, ITargetProvider provider, RaltaRix.Adapters.Design.MatchRuleOption matchRuleOption) {
            // The target comes from the match control itself, not from the stored field, so a
            // control whose target is another type gets no rules.
            RaltaRix.Adapters.RENDABEX.Targets.RENDABEXTreeListTarget nTarget = (((IControl)(control)).Target as RaltaRix.Adapters.RENDABEX.Targets.RENDABEXTreeListTarget);

            // Ensure Target exists...

            if(nTarget == null) {
                // No rule is attempted here, and matchRuleOption is not consulted on any path of
                // this method.
                return false;
            }

            // The MatchRule to create...
            bool nResult = this.CreateRENDABEXControlNameMatchRule(control, provider);

            // If no MatchRule was created, try to build a Class/Name rule...
            if((nResult == false)) {
                // The fallback runs only when the name rule reports false, and the result of
                // whichever rule ran last is returned.
                nResult = this.CreateClassNameMatchRule(control, provider);
            }
            return nResult;
        }

        ///	<summary>
        ///	Create a control name MatchRule for the specified control using the specified Provider.
        ///	</summary>
        protected virtual bool CreateRENDABEXControlNameMatchRule(IMatchControl control, ITargetProvider provider) {
            // This is virtual, so subclasses can swap the first rule; the rule type is handed to
            // CreateAndValidateMatchRule, whose bool becomes the result.
            return this.CreateAndValidateMatchRule(typeof(RaltaRix.Adapters.RENDABEX.MatchRules.RENDABEXControlNameMatchRule), control, provider);
        }

        #endregion
    }
}
