/*
 * Designer for CSSFrameButton targets that reports the adapters' CheckBox control type.
 */
using System;
using RaltaRix.Adapters.Windows.Design;

namespace RaltaRix.Adapters.Siebel6.Design
{
   public class CSSFrameButtonTargetDesigner : WindowDesigner
   {
      #region Methods

      /// <summary>
      /// Always returns this fixed type; the class keeps no state.
      /// </summary>
      public override Type GetControlType()
      {
         return typeof(RaltaRix.Adapters.Controls.CheckBox);
      }

      #endregion Methods
   }
}
