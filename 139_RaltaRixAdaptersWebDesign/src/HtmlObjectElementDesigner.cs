/*
 * Provides design-time support for object elements and for the window an object hosts. The element
 * designer names and matches the object by its attributes, trying name, classid, code, codetype
 * and type in turn after id and schema row. On the first hit test it builds a window designer for
 * the object's window and registers it as that window's substitute, first displacing any
 * substitute that is already there. From then on hit tests are delegated to the window designer.
 * The window designer reuses the container's existing designer for the window to report the
 * control type, and restricts Debug Matching selection to controls that are children of this
 * object.
 */
namespace RaltaRix.Adapters.Web.Design
{
    using System;
    using System.ComponentModel.Design;

    using RaltaRix.Adapters;
    using RaltaRix.Adapters.Design;
    using RaltaRix.Adapters.Web.Design.Forms;
    using RaltaRix.Adapters.Web;
    using RaltaRix.Adapters.Web.Design.Forms;
    using RaltaRix.Adapters.Windows;

    using Torrovio.Exceptions;
    using RaltaRix.Diagnostics;

    ///  <summary>
    ///  Designer class for the HtmlObjectElement class.
    ///  </summary>
    public class HtmlObjectElementDesigner : RaltaRix.Adapters.Web.Design.HtmlElementDesigner
    {
        /// <summary>
        /// Assigned only by Initialize; the other members dereference it without a check.
        /// </summary>
        private RaltaRix.Adapters.Web.HtmlObjectElement mHtmlObjectElement;
        /// <summary>
        /// Created lazily by GetDesignerAtPoint once the object exposes a window, then kept for the
        /// designer's lifetime.
        /// </summary>
        private HtmlObjectElementWindowDesigner mDesigner;

        public RaltaRix.Adapters.Web.HtmlObjectElement HtmlObjectElement
        {
            get
            {
                return mHtmlObjectElement;
            }
        }

        #region Overridden Methods

        /// <summary>
        /// Creates a unique friendly name for the element.
        /// </summary>
        protected override string CreateUniqueName()
        {
            // Only null is tested, so a blank name is still used as the naming seed.
            if (this.HtmlObjectElement.Name != null)
            {
                return this.CreateUniqueName(this.HtmlObjectElement.Name);
            }
            return base.CreateUniqueName();
        }

        /// <summary>
        /// Returns the type for the proxy control associated with this designer.
        /// </summary>
        public override System.Type GetControlType()
        {
            // Every object maps to the WebObject proxy, whatever its classid or type.
            return typeof(RaltaRix.Adapters.Web.Controls.WebObject);
        }

        /// <summary>
        /// Initializes the designer with the element associated with it.
        /// </summary>
        /// <param name="component">The HtmlObjectElement to associate with this designer.</param>
        public override void Initialize(System.ComponentModel.IComponent component)
        {
            // Components of any other type are rejected here before the base class is initialized.
            this.mHtmlObjectElement = component as HtmlObjectElement;
            if (this.mHtmlObjectElement == null)
                throw new Torrovio.Exceptions.BaseApplicationException("Component is not an HtmlObjectElement.");
            base.Initialize(component);
        }

        /// <summary>
        /// Returns the target designer at the given point if any.  The target designer is used for
        /// reporting its properties and creating match rules.
        /// </summary>
        /// <param name="point">The point to check.</param>
        /// <param name="mode">The mode that the point was checked for (Default, Default Matching, Debug Matching).</param>
        /// <returns>The target designer at the given point, if any.  Null otherwise.</returns>
        public override IInterrogationTargetDesigner GetDesignerAtPoint(System.Drawing.Point point, string mode)
        {
            IInterrogationTargetDesigner designer = this; // This component is always mapped if the component tree is displayed at all
            // The window lookup and substitution happen at most once. After mDesigner is set,
            // later calls skip straight to delegation.
            if (this.mDesigner == null)
            {
                // When the object exposes no window, nothing is created and the method returns
                // this designer. The lookup is retried on the next call.
                IWindow window = this.HtmlObjectElement.ObjectWindow;
                if (window != null)
                {
                    if (this.TargetDesignerContainer.IsSubstituted(window))
                    {
                        Diagnostic.TraceVerbose(TraceCategory.WEB, String.Format("HtmlObjectElementDesigner - Replacing substitute designer for window {0}", window));
                        // The window was mapped already, so it has been substituted
                        // we need to remove the existing designer and dispose it since we are overriding the default designer.
                        // Later, when our browser window designer is disposed we don't want to replace our substituted designer so we have to call RemoveDesignerSubstitute.
                        ITargetDesigner existingDesigner = this.TargetDesignerContainer.GetDesigner(window);
                        // The existing designer must be read before its substitute entry is
                        // removed, and the removal must come before Dispose, as the existing
                        // comments describe.
                        this.TargetDesignerContainer.RemoveDesignerSubstitute(window);
                        existingDesigner.Dispose();//causes substitute to be replaced with default designer.
                    }
                    this.mDesigner = new HtmlObjectElementWindowDesigner(this.HtmlObjectElement);
                    // Initialize runs before AddDesignerSubstitute. Its lookup of the window's
                    // designer in the container therefore happens before this window designer is
                    // registered as the substitute.
                    this.mDesigner.Initialize(window);
                    // the window has not been mapped, so it's safe to map it as a substitute for it's designer
                    this.TargetDesignerContainer.AddDesignerSubstitute(window, this.mDesigner);
                }
            }
            // Once a window designer exists, its answer is returned even when it is null, so this
            // designer is no longer the fallback.
            if (this.mDesigner != null)
            {
                designer = this.mDesigner.GetDesignerAtPoint(point, mode);
            }
            return designer;
        }

        /// <summary>
        /// Creates default match rules for a proxy control.
        /// </summary>
        /// <param name="control">The control for which to create the match rules.</param>
        /// <param name="provider">The target provider that provided the values to the match rules if a matching control was found.</param>
        /// <param name="matchRuleOption">Indicates whether to create all match rules or just those that will guarantee uniqueness.</param>
        /// <returns>True if one or more match rules were created, false if none were created.</returns>
        public override bool CreateControlMatchRules(RaltaRix.Adapters.IMatchControl control, RaltaRix.Adapters.ITargetProvider provider, MatchRuleOption matchRuleOption)
        {
            // The || chain keeps only the first rule that is created and validated. An object with
            // no id, no schema row and no name but with a classid gets the classid rule. The type
            // attribute is the last candidate. matchRuleOption is not consulted.
            return this.CreateElementIdMatchRule(control, provider)
                || this.CreateTableSchemaRowMatchRule(control, provider)
                || this.CreateObjectNameMatchRule(control, provider)
                || this.CreateObjectClassIdMatchRule(control, provider)
                || this.CreateObjectCodeMatchRule(control, provider)
                || this.CreateObjectCodeTypeMatchRule(control, provider)
                || this.CreateObjectTypeMatchRule(control, provider);
        }

        /// <summary>
        /// Creates a match rule for the object name for an associated proxy control.
        /// </summary>
        /// <param name="control">
        /// The proxy control for which to create the match rule.
        /// </param>
        /// <param name="provider">
        /// An <see cref="ITargetProvider"/> that supplies runtime information for the match rule, such as an index.
        /// </param>
        /// <returns>
        /// true if the match rule is successfully created, otherwise false
        /// </returns>
        virtual protected bool CreateObjectNameMatchRule(RaltaRix.Adapters.IMatchControl control, RaltaRix.Adapters.ITargetProvider provider)
        {
            bool hasId = false;
            // Each attribute helper below skips null and whitespace-only values, so blank
            // attributes pass the chain on to the next candidate.
            if ((this.HtmlObjectElement.Name != null) && (this.HtmlObjectElement.Name.Trim() != ""))
                hasId = this.CreateAndValidateMatchRule(typeof(RaltaRix.Adapters.Web.MatchRules.ObjectNameMatchRule), control, provider);
            return hasId;
        }

        /// <summary>
        /// Creates a match rule for the object type for an associated proxy control.
        /// </summary>
        /// <param name="control">
        /// The proxy control for which to create the match rule.
        /// </param>
        /// <param name="provider">
        /// An <see cref="ITargetProvider"/> that supplies runtime information for the match rule, such as an index.
        /// </param>
        /// <returns>
        /// true if the match rule is successfully created, otherwise false
        /// </returns>
        virtual protected bool CreateObjectTypeMatchRule(RaltaRix.Adapters.IMatchControl control, RaltaRix.Adapters.ITargetProvider provider)
        {
            bool hasId = false;
            // The object's type attribute, the last candidate in the chain.
            if ((this.HtmlObjectElement.Type != null) && (this.HtmlObjectElement.Type.Trim() != ""))
                hasId = this.CreateAndValidateMatchRule(typeof(RaltaRix.Adapters.Web.MatchRules.ObjectTypeMatchRule), control, provider);
            return hasId;
        }

        /// <summary>
        /// Creates a match rule for the codetype attribute for an associated proxy control.
        /// </summary>
        /// <param name="control">
        /// The proxy control for which to create the match rule.
        /// </param>
        /// <param name="provider">
        /// An <see cref="ITargetProvider"/> that supplies runtime information for the match rule, such as an index.
        /// </param>
        /// <returns>
        /// true if the match rule is successfully created, otherwise false
        /// </returns>
        virtual protected bool CreateObjectCodeTypeMatchRule(RaltaRix.Adapters.IMatchControl control, RaltaRix.Adapters.ITargetProvider provider)
        {
            bool hasId = false;
            if ((this.HtmlObjectElement.CodeType != null) && (this.HtmlObjectElement.CodeType.Trim() != ""))
                hasId = this.CreateAndValidateMatchRule(typeof(RaltaRix.Adapters.Web.MatchRules.ObjectCodeTypeMatchRule), control, provider);
            return hasId;
        }

        /// <summary>
        /// Creates a match rule for the classid attribute for an associated proxy control.
        /// </summary>
        /// <param name="control">
        /// The proxy control for which to create the match rule.
        /// </param>
        /// <param name="provider">
        /// An <see cref="ITargetProvider"/> that supplies runtime information for the match rule, such as an index.
        /// </param>
        /// <returns>
        /// true if the match rule is successfully created, otherwise false
        /// </returns>
        virtual protected bool CreateObjectClassIdMatchRule(RaltaRix.Adapters.IMatchControl control, RaltaRix.Adapters.ITargetProvider provider)
        {
            bool hasId = false;
            if ((this.HtmlObjectElement.ClassId != null) && (this.HtmlObjectElement.ClassId.Trim() != ""))
                hasId = this.CreateAndValidateMatchRule(typeof(RaltaRix.Adapters.Web.MatchRules.ObjectClassIdMatchRule), control, provider);
            return hasId;
        }

        /// <summary>
        /// Creates a match rule for the code attribute for an associated proxy control.
        /// </summary>
        /// <param name="control">
        /// The proxy control for which to create the match rule.
        /// </param>
        /// <param name="provider">
        /// An <see cref="ITargetProvider"/> that supplies runtime information for the match rule, such as an index.
        /// </param>
        /// <returns>
        /// true if the match rule is successfully created, otherwise false
        /// </returns>
        virtual protected bool CreateObjectCodeMatchRule(RaltaRix.Adapters.IMatchControl control, RaltaRix.Adapters.ITargetProvider provider)
        {
            bool hasId = false;
            if ((this.HtmlObjectElement.Code != null) && (this.HtmlObjectElement.Code.Trim() != ""))
                hasId = this.CreateAndValidateMatchRule(typeof(RaltaRix.Adapters.Web.MatchRules.ObjectCodeMatchRule), control, provider);
            return hasId;
        }

        #endregion

    }

    /// <summary>
    /// Designer for the window hosted by an HTML object element.
    /// </summary>
    public class HtmlObjectElementWindowDesigner : RaltaRix.Adapters.Windows.Design.WindowDesigner
    {
        /// <summary>
        /// The object element this window belongs to. It serves as the parent target and as the
        /// reference for Debug Matching checks.
        /// </summary>
        private RaltaRix.Adapters.ITarget mElement;
        /// <summary>
        /// The designer the container already holds for this window, found during Initialize.
        /// GetControlType delegates to it.
        /// </summary>
        private ITargetDesigner mDesigner;

        /// <summary>
        /// Takes the owning element as a plain target. Initialize must still be called with the
        /// window before GetControlType is used.
        /// </summary>
        public HtmlObjectElementWindowDesigner(RaltaRix.Adapters.ITarget element)
        {
            this.mElement = element;
        }

        public RaltaRix.Adapters.ITarget HtmlObjectElement
        {
            get
            {
                return this.mElement;
            }
        }

        #region Overridden Methods

        public override void Initialize(System.ComponentModel.IComponent component)
        {
            base.Initialize(component); // calls initialize on the proxy (target) and subsequently creates a proxy control if we are attached

            // Read after base.Initialize so that this.Window is available. A missing designer
            // makes Initialize throw, which leaves mDesigner null.
            this.mDesigner = this.TargetDesignerContainer.GetDesigner(this.Window);
            if (this.mDesigner == null)
                throw new Torrovio.Exceptions.BaseApplicationException("Component does not have an associated designer.");
        }

        /// <summary>
		/// Returns the parent target (which can never be null).  Normally this is the proxy.Target, but
		/// is overridable so non-proxy designers can get the target from a different source.
		/// </summary>
		/// <param name="control">The control for which to get the parent target.</param>
		protected override RaltaRix.Adapters.ITarget GetParentTarget(RaltaRix.Adapters.IControl control)
		{
			// Always the owning object element, never a target derived from the control.
			return this.mElement;
		}

		/// <summary>
		/// Returns the type for the proxy control associated with this designer.
		/// </summary>
		public override System.Type GetControlType()
		{
			// Throws if Initialize has not completed, because mDesigner would be null.
			return this.mDesigner.GetControlType();
		}

		/// <summary>
		/// Returns true if the target can be selected given the mode it is being checked for selection in
		/// (Default, Default Matching, Debug Matching).
		/// </summary>
		/// <param name="mode">The mode to check.</param>
		/// <returns>True if the target can be selected.</returns>
		protected override bool AllowSelection(string mode)
		{
			// In Debug Matching, selection is allowed only when the control chosen in the match
			// rule debugger is a direct child of this object element. All other modes defer to the
			// base rule.
			if(mode == "Debug Matching")
			{
				bool allow = false;
				IControl selectedControl = this.MatchRuleDebuggerService.SelectedControl;
				// With no selected control, selection stays disallowed.
				if(selectedControl != null)
				{
					if((selectedControl.Parent != null) && (selectedControl.Parent.Target == this.HtmlObjectElement))
						allow = true;
				}
				return allow;
			}
			else
				return base.AllowSelection (mode);
		}

		/// <summary>
		/// Returns the target designer at the given point if any.  The target designer is used for
		/// reporting its properties and creating match rules.
		/// </summary>
		/// <param name="point">The point to check.</param>
		/// <param name="mode">The mode that the point was checked for (Default, Default Matching, Debug Matching).</param>
		/// <returns>The target designer at the given point, if any.  Null otherwise.</returns>
		public override IInterrogationTargetDesigner GetDesignerAtPoint(System.Drawing.Point point, string mode)
		{
			// In Debug Matching the hit test returns this designer when the selected control is a
			// direct child of the object element. Otherwise it asks the child designer under the
			// point and recurses into it with the same mode.
			if(mode == "Debug Matching")
			{
				IInterrogationTargetDesigner designer = null;
				IControl selectedControl = this.MatchRuleDebuggerService.SelectedControl;
				// With no control selected in the debugger the result is null, even over a child
				// designer.
				if (selectedControl != null)
				{
					if (selectedControl.Parent != null && (selectedControl.Parent.Target == this.HtmlObjectElement))
						designer = this;
					if (designer == null)
					{
						designer = this.GetChildDesignerAtPoint(point);
						if (designer != null)
							designer = designer.GetDesignerAtPoint(point, mode);
					}
				}
				return designer;
			}
			else
				return base.GetDesignerAtPoint (point, mode);
		}

		/// <summary>
		/// Creates default match rules for a proxy control.
		/// </summary>
		/// <param name="control">The control for which to create the match rules.</param>
		/// <param name="provider">The target provider that provided the values to the match rules if a matching control was found.</param>
        /// <param name="matchRuleOption">Indicates whether to create all match rules or just those that will guarantee uniqueness.</param>
		/// <returns>True if one or more match rules were created, false if none were created.</returns>
		public override bool CreateControlMatchRules(RaltaRix.Adapters.IMatchControl control, RaltaRix.Adapters.ITargetProvider provider, MatchRuleOption matchRuleOption)
		{
			// Window-hosted controls get only a window type rule. matchRuleOption is ignored and
			// the element attribute rules are not tried here.
			return this.CreateWindowTypeMatchRule(control, provider);
		}

		#endregion

	}
}
