/*
 * Wraps a top-level dialog element. It has an empty parent uri and may carry a custom target type
 * name. It comes to the front through its native window and always reports a non-blank id.
 */
using System;
using Torrovio.UIAutomation.DialogMonitoring;
using Torrovio.Remoting;
using RaltaRix.Adapters.Windows;
using RaltaRix.Virtual.Interfaces;

namespace Torrovio.UIAutomation.ControlWrappers
{
   internal class UIAutomationDialogWrapper : UIAutomationControlWrapper
   {
      internal UIAutomationDialogWrapper(UIAutomationClient.IUIAutomationElement element, Type customDialogType, UIAutomationDialogMonitor dialogMonitor, IWindowsAdapter adapter)
         : base(element, IpcUri.Empty, dialogMonitor, adapter)
      {

         // Runs after the base constructor, so a custom type overrides any alternate name the
         // dialog monitor supplied.
         if (customDialogType != null)
         {
            this.mTargetTypeName = customDialogType.FullName;
         }
      }

      public override void Activate(ref ObjectUri o)
      {
         var hwnd = UIAutomationUtilities.GetElementNativeHandle(NativeElement);
         // Elements without a native window handle are left where they are.
         if (hwnd != IntPtr.Zero)
         {
            global::RaltaRix.Adapters.Windows.WindowHelper.SetForegroundWindow(hwnd);
         }
      }
      public override string GetId(ref ObjectUri o)
      {
         string result = base.GetId(ref o);

         //We override GetId in order to make dialogs identify themselves.  Override for
         //specific dialog types (message box, etc) if needed.
         if (string.IsNullOrWhiteSpace(result))
         {
            var name = this.GetName(ref o);
            var controlTypeName = this.NativeElement.CurrentLocalizedControlType;
            // For example, a localized type of "dialog" and a name of "Options" give
            // "dialog_Options"; an empty name still yields "dialog_".
            result = controlTypeName + "_" + name;
         }

         return result;
      }
   }
}
