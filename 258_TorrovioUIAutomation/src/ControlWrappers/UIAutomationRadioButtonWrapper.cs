/*
 * Wraps radio button elements as virtual radio buttons. Checked state is read from the element's
 * selection state, and a button is checked by selecting it. A not-enabled failure from UI
 * Automation is turned into an application exception that names the button's uri.
 */
using System;
using System.Runtime.InteropServices;
using RaltaRix.Virtual.Interfaces;
using Torrovio.Exceptions;
using Torrovio.Remoting;
using Torrovio.UIAutomation.DialogMonitoring;
using RaltaRix.Adapters.Windows;

namespace Torrovio.UIAutomation.ControlWrappers
{
   internal class UIAutomationRadioButtonWrapper : UIAutomationControlWrapper, IVirtualRadioButton
   {
      const string RADIOBUTTON_TARGET_TYPE_NAME = "RaltaRix.Adapters.Virtual.VirtualTargets.VirtualRadioButton";

      internal UIAutomationRadioButtonWrapper(UIAutomationClient.IUIAutomationElement element, IpcUri parentUri, UIAutomationDialogMonitor dialogMonitor, IWindowsAdapter adapter)
         : base(element, parentUri, dialogMonitor, adapter)
      { }
      public static bool CanWrapElement(UIAutomationClient.IUIAutomationElement element)
      {
         // Only the control type id is tested; enabled and focusable state do not matter.
         return element.CurrentControlType == 50013;
      }

      public event VirtualEventDelegate CheckedChanged;
      public event VirtualEventDelegate CheckStateChanged;

      public bool GetAutoCheck(ref ObjectUri o)
      {
         throw new NotImplementedException();
      }
      public bool GetChecked(ref ObjectUri o)
      {
         return UIAutomationUtilities.IsSelected(this.NativeElement);
      }
      public void SetChecked(ref ObjectUri o, bool value)
      {
         if (value)
         {
            try
            {
               UIAutomationUtilities.Select(this.NativeElement);
            }
            catch (COMException e)
            {
               // Only the not-enabled HRESULT is translated. Any other COM error is rethrown with
               // its original stack by the bare throw.
               if (e.ErrorCode == -2147220992)  //UIA_E_ELEMENTNOTENABLED
               { 
                  throw new BaseApplicationException("Cannot change check state.  Radio button " + mUri.ToString() + " is not enabled.", e); 
               }
               else
               {
                  throw;
               }
            }
         }
         else
         {
            throw new System.NotImplementedException();
         }
      }
      public CheckState GetCheckState(ref ObjectUri o)
      {
         // Radio buttons are treated as two-state, so Indeterminate is never reported, which
         // matches GetThreeState.
         return GetChecked(ref o) ? CheckState.Checked : CheckState.Unchecked;
      }
      public void SetCheckState(ref ObjectUri o, CheckState value)
      {
         // Unchecked and Indeterminate both compare unequal to Checked, so both reach SetChecked
         // with false.
         this.SetChecked(ref o, value == CheckState.Checked);
      }
      public bool GetThreeState(ref ObjectUri o)
      {
         return false;
      }

      public override string VirtualTargetTypeName
      {
         get
         {
            // The value is fixed, overriding any type name the constructor chose.
            return RADIOBUTTON_TARGET_TYPE_NAME;
         }
      }
   }
}
