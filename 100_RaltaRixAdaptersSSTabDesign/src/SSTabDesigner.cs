/*
 * Designer for an ActiveX container that finds which child designer lies under a point: it checks
 * the container's windowless children first and otherwise uses the base class's lookup. Initialize
 * must run first, since it stores the container that the hit test reads.
 */
using System;
using System.ComponentModel;
using System.Drawing;

using RaltaRix;
using RaltaRix.Adapters.ActiveX;
using RaltaRix.Adapters.ActiveX.Design;
using RaltaRix.Adapters.Design;
using RaltaRix.Adapters.Targets;

namespace RaltaRix.Adapters.SSTab.Design
{
  /// <summary>
  /// The designer for the SSTab adapter.
  /// </summary>
  public class SSTabDesigner:ActiveXContainerDesigner
  {

    #region Framework Code
    /// <summary>
    /// Set only by Initialize and null until then, so GetChildDesignerAtPoint needs Initialize to
    /// have run.
    /// </summary>
    IActiveXContainer mTarget=null;
    /// <summary>
    /// Initializes the designer with the specified component.
    /// </summary>
    /// <param name="component">The component to associate with the designer.</param>
    /// <exception cref="Torrovio.Exceptions.BaseApplicationException">Thrown if the component is not a IActiveXContainer.</exception>
    public override void Initialize(IComponent component)
    {
      mTarget=component as IActiveXContainer;
      if(mTarget==null)
      {
        throw new Torrovio.Exceptions.BaseApplicationException("Component is not a IActiveXContainer.");
      }

      // Runs only after the type check passes, so a wrong component never reaches base
      // initialization.
      base.Initialize(component);
    }

    /// <summary>
    /// Gets the child designer at the given point.  If the point is not in a designer null is returned.
    /// </summary>
    /// <param name="point">The point to test.</param>
    /// <returns>The child designer at the point, or null.</returns>
    protected override IInterrogationTargetDesigner GetChildDesignerAtPoint(Point point)
    {
      //try and see if it is in a windoless one...if so then it is easy
      IInterrogationTargetDesigner target=null;
      // Point is a struct, so shifting this copy leaves the original point intact for the base
      // fallback.
      Point pnt=point;
      //remove the offset...the windoless points are always relative to the handle
      pnt.X-=mTarget.ParentWindow.ScreenRectangle.X;
      // For example, a point at (150,80) with the parent window at (100,50) becomes (50,30).
      pnt.Y-=mTarget.ParentWindow.ScreenRectangle.Y;

      // The first child whose rectangle contains the point wins, so overlapping children resolve
      // in collection order.
      foreach(ActiveXWindowlessTarget child in mTarget.WindowlessChildren)
      {
        if(child.Rectangle.Contains(pnt))
        {
          // If the mapped designer is not an IInterrogationTargetDesigner, this gives null, and
          // the loop still stops, leaving the base lookup to answer.
          target=this.TargetDesignerContainer.GetDesigner((ITarget)child) as IInterrogationTargetDesigner;
          break;
        }
      }
      
      if(target==null)
      {
        // Gets the original, unshifted point.
        target=base.GetChildDesignerAtPoint(point);
      }

      return target;
    }
    
    /// <summary>
    /// The mapped control type for the designer.
    /// </summary>
    /// <returns>The control type.</returns>
    public override Type GetControlType()
    {
      return typeof(RaltaRix.Adapters.Controls.TabStrip);
    }
    #endregion //Framework Code
  }//SSTabDesigner
} //ns
