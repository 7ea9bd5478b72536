/*
 * Supplies the design-time behaviour for ActiveX containers. Initialize binds the designer to an
 * IActiveXContainer and rejects any other component, so the later calls can rely on mTarget being
 * set. Hit-testing first turns the screen point into the container's window-relative, scaled
 * coordinates and checks the windowless children against it. Only when no child contains the point
 * does it fall back to the base window search. GetControlType maps the container's concrete kind
 * to the control class used for new flow items.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using RaltaRix.Adapters.Design;
using RaltaRix.Adapters.Windows.Design;

namespace RaltaRix.Adapters.ActiveX.Design
{
   /// <summary>
   /// Interrogation designer for an <b><i><c>ActiveXContainer</c></i></b>.  
   /// Provides the common design experience for <b><i><c>ActiveXContainer</c></i></b> and its descendants.
   /// </summary>
   public class ActiveXContainerDesigner : FormBaseDesigner
   {
      /// <summary>
      /// Set only by Initialize. GetChildDesignerAtPoint and GetControlType dereference it without
      /// a check, so Initialize must run before either of them.
      /// </summary>
      private IActiveXContainer mTarget;

      #region FormBaseDesigner Overrides

      /// <summary>
      /// Initialize the designer for a given <b><i><c>ActiveXContainer</c></i></b>
      /// </summary>
      /// <param name="component">The reference to the <b><i><c>ActiveXContainer</c></i></b> being designed.</param>
      /// <exception cref="Torrovio.Exceptions.BaseApplicationException">If the <b><i><c>component</c></i></b> is not an <b><i><c>IActiveXContainer</c></i></b></exception>
      public override void Initialize(IComponent component)
      {
         // The as cast yields null instead of throwing, so the check below is what turns a wrong
         // component type into the application exception.
         mTarget = component as IActiveXContainer;
         if (mTarget == null)
            throw new Torrovio.Exceptions.BaseApplicationException("Component is not a IActiveXContainer.");
         // Base initialization runs only after the type check passes, so a rejected component
         // never reaches it.
         base.Initialize(component);
      }
      /// <summary>
      /// Gets the designer (if any) for the child target (usually a control) at the specified point.
      /// </summary>
      /// <param name="point">The trap point in screen coordinates.</param>
      /// <returns>The \'best\' interrogation targetdesigner given the point</returns>
      protected override IInterrogationTargetDesigner GetChildDesignerAtPoint(Point point)
      {
         IInterrogationTargetDesigner designer = null;
         // Point is a struct, so pnt is a copy and the original screen point stays intact for the
         // base fallback below.
         Point pnt = point;
         //ActiveX containers host windowless children so if we are hovering over a windowless child they should get the focus
         pnt.X -= mTarget.ParentWindow.ScreenRectangle.X;
         pnt.Y -= mTarget.ParentWindow.ScreenRectangle.Y;

         // The children's rectangles are compared with this scaled, window-relative point, not
         // with the raw screen point.
         Adapters.Windows.WindowHelper.ConvertToCurrentScaling(ref pnt);

         // The first child whose rectangle contains the point wins, and the loop stops there.
         // Overlapping children later in the list are never considered.
         foreach(ActiveXWindowlessTarget target in mTarget.WindowlessChildren)
            if (target.Rectangle.Contains(pnt))
            {
               // If the registered designer is not an IInterrogationTargetDesigner, as leaves
               // designer null and the base lookup below still runs.
               designer = TargetDesignerContainer.GetDesigner(target) as IInterrogationTargetDesigner;
               break;
            }
         // The base search gets the untouched screen point, not the adjusted copy.
         if (designer == null)
            designer = base.GetChildDesignerAtPoint(point);
         return designer;
      }

      /// <summary>
      /// Gets the type of TestStudio control when creating a new Test Flow Item using the target
      /// <remarks>The type returend MUST be a class that inherits from <see cref="RaltaRix.Adapters.Control"/></remarks>
      /// </summary>
      /// <returns></returns>
      public override Type GetControlType()
      {
         // GroupBox is tested before MdiChild, and any other container defaults to Form.
         if (mTarget is ActiveXContainerGroupBox)
            return typeof(Adapters.Controls.GroupBox);
         if (mTarget is ActiveXContainerMdiChild)
            return typeof(Adapters.Controls.MdiChild);
         return typeof(Adapters.Controls.Form);
      }

      #endregion
   }
}
