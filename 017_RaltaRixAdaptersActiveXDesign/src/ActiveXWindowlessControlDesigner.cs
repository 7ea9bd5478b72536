/*
 * Design-time support for windowless ActiveX children, which are drawn inside a parent window
 * rather than owning one. Initialize checks the component type and stores it, and every override
 * reaches the target through the WindowlessTarget property. Highlighting brings the container
 * window to the front and then repeatedly inverts the child's rectangle on the parent's handle.
 * Naming and match rules prefer the windowless Name, then the VB control name. Selection is
 * allowed in every mode.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using RaltaRix.Adapters.Design;
using RaltaRix.Adapters.Virtual.VirtualTargets;
using RaltaRix.Adapters.Virtual.Design;
using RaltaRix.Adapters.Windows;

namespace RaltaRix.Adapters.ActiveX.Design
{
   /// <summary>
   /// Interrogation designer for a <b><i><c>ActiveXWindowlessControl</c></i></b>.
   /// </summary>
   public class ActiveXWindowlessControlDesigner : VirtualControlDesigner
   {
      /// <summary>
      /// Set only by Initialize and exposed through WindowlessTarget, which the overrides
      /// dereference without a null check.
      /// </summary>
      private ActiveXWindowlessTarget mTarget;

      #region Properties

      /// <summary>
      /// Gets the reference to the <b><i><c>ActiveXWindowlessTarget</c></i></b> associated to this designer.
      /// </summary>
      public ActiveXWindowlessTarget WindowlessTarget
      {
         get {return mTarget;}
      }
      #endregion

      #region InterrogationTargetDesigner Overrides

      /// <summary>
      /// The container is cast to IWindow directly, so a container that does not implement it
      /// throws InvalidCastException before any inversion happens.
      /// </summary>
      protected virtual void OnHighlight(object sender, EventArgs args)
      {
         ((IWindow)VirtualControl.VirtualControlContainer).SetForegroundWindow();

         // Ten passes with a 100 ms sleep each block the calling thread for about one second while
         // the target flashes.
         for (int i = 0; i < 10; i++)
         {
            Invert();
            Thread.Sleep(100);
         }
      }
      /// <summary>
      /// Handle the inverting of the target.
      /// </summary>
      protected override void Invert()
      {
         // The rectangle is relative to the parent window, so the inversion is drawn through the
         // parent's handle, because the target has no handle of its own.
         InterrogationHelper.Invert(WindowlessTarget.Parent.GetHandle(), WindowlessTarget.Rectangle);
      }
      /// <summary>
      /// Indicates whether or not this designer should be \'selected\' based on the \'mode\' in which SpyOne is running.
      /// </summary>
      /// <param name="mode">The mode (\'point/spy\' or \'highlight\') that SpyOne is running.</param>
      /// <returns>True if this designer should be \'selected\'; otherwise false.</returns>
      protected override bool AllowSelection(string mode)
      {
         // The mode argument is ignored, so windowless targets can be selected in both point and
         // highlight modes.
         return true;
      }

      #endregion

      #region ControlDesigner Overrides

      /// <summary>
      /// Gets the type of TestStudio control when creating a new Test Flow Item using the target
      /// <remarks>The type returend MUST be a class that inherits from <see cref="RaltaRix.Adapters.Control"/></remarks>
      /// </summary>
      /// <returns></returns>
      public override Type GetControlType()
      {
         // Unlike the other designers, this returns the ActiveX adapter type itself rather than
         // one of the generic Controls classes.
         return typeof(ActiveXWindowlessControl);
      }
      /// <summary>
      /// Create a unique name in the class of the target.
      /// </summary>
      /// <returns>The name</returns>
      protected override string CreateUniqueName()
      {
         // Name takes priority over VBControlName. For example, Name "grid" with VBControlName
         // "Grid1" yields a name built from "grid", and if both are blank the base naming is used.
         if (WindowlessTarget.Name != null && WindowlessTarget.Name.Trim() != String.Empty)
            return CreateUniqueName(WindowlessTarget.Name);
         if (WindowlessTarget.VBControlName != null && WindowlessTarget.VBControlName.Trim() != String.Empty)
            return CreateUniqueName(WindowlessTarget.VBControlName);

         return base.CreateUniqueName();
      }

      /// <summary>
      /// Create and setup [valid] match rules for the window target associated to this designer based on the 
      /// <see cref="RaltaRix.Adapters.Design.MatchRuleOption"/>.
      /// </summary>
      /// <param name="control">The control, if any, that holds the scripts that will use these match rules.</param>
      /// <param name="provider">The provider if running in TestStudio.</param>
      /// <param name="matchRuleOption">Indicates the tyep of match properties to use.  Specifically either \'Best Match\' or \'Exact Match\'.</param>
      /// <returns>True if any rules where applied to the target, otherwise false.</returns>
      public override bool CreateControlMatchRules(IMatchControl control, Adapters.ITargetProvider provider, MatchRuleOption matchRuleOption)
      {
         // Unlike the windowed control designer, this never falls back to base rules, so it
         // returns false when both names are blank.
         bool added = false;
         if (WindowlessTarget.Name != null && WindowlessTarget.Name.Trim() != String.Empty)
            added = CreateAndValidateMatchRule(typeof(ActiveXWindowlessControlNameMatchRule), control, provider);

         bool vbNameAdded = false;
         // Both checks always run, so a target with both names can get two rules.
         if (WindowlessTarget.VBControlName != null && WindowlessTarget.VBControlName.Trim() != String.Empty)
            vbNameAdded = CreateAndValidateMatchRule(typeof(VisualBasicControlNameMatchRule), control, provider);

         // The result is true if either rule was created and validated.
         return added | vbNameAdded;
      }
      /// <summary>
      /// Initialize the designer with a given windowless control.
      /// </summary>
      /// <param name="component">The reference to the <see cref="RaltaRix.Adapters.ActiveX.ActiveXWindowlessTarget"/> being designed.</param>
      /// <exception cref="Torrovio.Exceptions.BaseApplicationException">Thrown if the <b><i><c>component</c></i></b> is not a <see cref="RaltaRix.Adapters.ActiveX.ActiveXWindowlessTarget"/></exception>
      public override void Initialize(System.ComponentModel.IComponent component)
      {
         // A failed cast leaves mTarget null, which the next line turns into the application
         // exception.
         mTarget = component as ActiveXWindowlessTarget;
         if (mTarget == null)
            throw new Torrovio.Exceptions.BaseApplicationException("Component is not a ActiveXWindowlessTarget.");
      
         // Base initialization runs only for a valid ActiveXWindowlessTarget.
         base.Initialize (component);
      }
      #endregion
   }
}
