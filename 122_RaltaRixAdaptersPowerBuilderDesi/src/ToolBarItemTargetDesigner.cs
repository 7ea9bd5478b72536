/*
 * Designer for a single item on a PowerBuilder toolbar. Initialize must run first: it stores the
 * component as a ToolBarItemTarget, and naming, parent lookup and designer-at-point all read that
 * stored target. Match rules are tried in a fixed order, text then menu id then group id, and the
 * method stops at the first one that is created and validated. GetDesignerAtPoint decides from the
 * display mode string alone whether this designer answers; the point argument is never examined.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.ComponentModel.Design;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Design;
using RaltaRix.Adapters.PowerBuilder.MatchRules;
using RaltaRix.Adapters.Windows.Design;
using Torrovio.Exceptions;
using RaltaRix.Adapters.Virtual.Design;

namespace RaltaRix.Adapters.PowerBuilder.Design
{
    /// <summary>
    /// Interfaces with the UI to create MatchRules for the <see cref="ToolBarItemTarget"/>.
    /// </summary>
    public class ToolBarItemTargetDesigner : VirtualControlDesigner
    {
        /// <summary>
        /// Intializes the Designer at design time.
        /// </summary>
        public override void Initialize(IComponent component)
        {
            // The as-cast makes any other component null. The next line turns that into an
            // exception before base initialisation runs.
            mTarget = component as ToolBarItemTarget;
            if (mTarget == null) throw new BaseApplicationException("Component is not a ToolBarItemTarget.");
            base.Initialize(component);
        }

        #region Methods
        protected override string CreateUniqueName()
        {
            // Naming prefers the item's Name, then its Text, then the base default. Null and empty
            // both count as missing, but whitespace counts as present. For example, Name "" with
            // Text "Save" seeds the unique name from "Save".
            string name = this.mTarget.Name;
            if (!string.IsNullOrEmpty(name))
            {
                return base.CreateUniqueName(name);
            }
            string text = this.mTarget.Text;
            if (!string.IsNullOrEmpty(text))
            {
                return base.CreateUniqueName(this.mTarget.Text);
            }
            // Reached only when both Name and Text are null or empty.
            return base.CreateUniqueName();
        }
        #endregion

        #region Properties
        /// <summary>
        /// Returns the mTarget object that is the subject of the currently visible Add/Replace Selector dialog.
        /// </summary>
        private ToolBarItemTarget mTarget; 
        #endregion

        #region Match Rules for Replace Selector Dialog
        /// <summary>
        /// Determines whether the currently referenced <see cref="IControl"/> can be selected in the given mode.
        /// </summary>
        /// <param name="mode">The current mode.</param>
        /// <returns>Always true.</returns>
		protected override bool AllowSelection(string mode)
		{ 
            return true;
        }
        #endregion

        #region IInterrogationCanvasDesigner Members
        /// <summary>
        /// Returns this designer when it applies to the given display mode.
        /// </summary>
        /// <param name="point">Location of the mouse in client coordinates.</param>
        /// <param name="mode">The display mode.</param>
        /// <returns>Object that implments <see cref="IInterrogationDesigner"/>.
        /// Returns null if there's no way to get this instance again.
        /// </returns>
        public override IInterrogationTargetDesigner GetDesignerAtPoint(System.Drawing.Point point, string mode)
        {
            // Mode strings are compared exactly and case-sensitively. Any mode other than the
            // three handled here falls through to null.
            if (mode == "Default")
                return this;
            else if (mode == "Debug Matching")
            {
                // In debug-matching mode, this designer answers only when the debugger's selected
                // control has a parent whose target equals, by ==, this item's parent target.
                IControl selectedControl = this.MatchRuleDebuggerService.SelectedControl;
                if (selectedControl != null)
                {
                    // Each nested check guards one null step in the chain selected control,
                    // parent, parent target, this item's parent target. Any null along the way
                    // ends in the final return null.
                    if (selectedControl.Parent != null)
                    {
                        if (selectedControl.Parent.Target != null)
                        {
                            if (mTarget.ParentTarget != null)
                            {
                                if (mTarget.ParentTarget == selectedControl.Parent.Target)
                                    return this;
                            }
                        }
                    }
                }
            }
            else if (mode == "Replace Control")
            {
                // In replace mode the result is this designer when the reported control type
                // equals the selected control's runtime type or derives from it. A subclass that
                // reports a different type therefore gets a different answer.
                IControl selectedControl = this.MatchRuleDebuggerService.SelectedControl;
                if (selectedControl != null)
                    if (selectedControl.GetType().IsAssignableFrom(GetControlType()))
                    return this;
            }
            // Null tells the caller that this designer does not apply in the given mode or for the
            // current selection.
            return null;
        }
        #endregion

        /// <summary>
        /// Returns the System.Type of the <see cref="IControl"/>.
        /// </summary>
        /// <returns></returns>
        public override Type GetControlType()
        {
            // The Replace Control check above also uses this type, so a subclass that overrides it
            // changes which selections it accepts there.
            return typeof(ToolBarItemControl);
        }

        #region Match Rules for Add Selector Dialog

        protected override ITarget GetParentTarget(IControl control)
        {
            // The control argument is ignored; the parent is always the stored target's
            // ParentTarget.
            return this.mTarget.ParentTarget;
        }

        /// <summary>
        /// Default method used to control match rule creation for the referenced <see cref="IControl"/>.
        /// </summary>
        /// <param name="control">The <see cref="IControl"/> being designed.</param>
        /// <param name="provider">The <see cref="ITargetProvider"/> for the <see cref="IControl"/> being designed.</param>
        /// <param name="matchRuleOption">A <see cref="MatchRuleOption"/> mode indicator.</param>
        public override bool CreateControlMatchRules(IMatchControl control, ITargetProvider provider,
			MatchRuleOption matchRuleOption)
		{
            // Targets that are not toolbar items are rejected with false before any rule is
            // attempted.
            if (control.Target is ToolBarItemTarget == false)
                return false;
            // Fallback order is text, then menu id, then group id, and each is tried only if all
            // earlier ones failed, so at most one rule is created. For example, with no usable
            // text but a valid menu id, only the menu-id rule is made.
            bool matchRuleCreated = this.CreateTextMatchRule(control, provider);
            if (!matchRuleCreated)
            {
                matchRuleCreated = this.CreateMenuIdMatchRule(control, provider);
                if (!matchRuleCreated)
                    matchRuleCreated = this.CreateGroupIdMatchRule(control, provider);
            }
            return matchRuleCreated;
		}

        /// <summary>
        /// Creates a <see cref="PowerBuilderToolBarItemTextMatchRule"/> to associate with the referenced <see cref="IControl"/>.
        /// </summary>
        /// <param name="control">The <see cref="IControl"/> being designed.</param>
        /// <param name="provider">The <see cref="ITargetProvider"/> for the <see cref="IControl"/> being designed.</param>
        /// <returns>True if a MatchRule is created for the column; otherwise false.</returns>
        protected override bool CreateTextMatchRule(IMatchControl control, ITargetProvider provider)
        {
            // Overrides the base text rule so the toolbar-specific rule type is used.
            // ToolBarDropDownItemTargetDesigner also reaches this override through its own
            // CreateControlMatchRules.
            return this.CreateAndValidateMatchRule(typeof(PowerBuilderToolBarItemTextMatchRule), control, provider);
        }

        /// <summary>
        /// Last fallback in CreateControlMatchRules. It returns the create-and-validate helper's
        /// result for the group-id rule type.
        /// </summary>
        protected virtual bool CreateGroupIdMatchRule(IMatchControl control, ITargetProvider provider)
        {
            return this.CreateAndValidateMatchRule(typeof(PowerBuilderToolBarItemGroupIdMatchRule), control, provider);
        }

        /// <summary>
        /// Second fallback, tried only after the text rule fails. It is virtual so a subclass can
        /// substitute another rule type.
        /// </summary>
        protected virtual bool CreateMenuIdMatchRule(IMatchControl control, ITargetProvider provider)
        {
            return this.CreateAndValidateMatchRule(typeof(PowerBuilderToolBarItemMenuIdMatchRule), control, provider);
        }
        #endregion

    }
}
