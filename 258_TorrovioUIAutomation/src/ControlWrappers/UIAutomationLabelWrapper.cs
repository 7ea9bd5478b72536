/*
 * Wraps non-focusable text elements and title bar elements as virtual labels whose text is the
 * element's name.
 */
using UIAutomationClient;
using RaltaRix.Virtual.Interfaces;
using Torrovio.Remoting;
using Torrovio.UIAutomation.DialogMonitoring;
using RaltaRix.Adapters.Windows;

namespace Torrovio.UIAutomation.ControlWrappers
{
   internal class UIAutomationLabelWrapper : UIAutomationControlWrapper, IVirtualLabel
   {
      const string LABEL_TARGET_TYPE_NAME = "RaltaRix.Adapters.Virtual.VirtualTargets.VirtualLabel";

      internal UIAutomationLabelWrapper(UIAutomationClient.IUIAutomationElement element, IpcUri parentUri, UIAutomationDialogMonitor dialogMonitor, IWindowsAdapter adapter)
         : base(element, parentUri, dialogMonitor, adapter)
      { }
      public static bool CanWrapElement(UIAutomationClient.IUIAutomationElement element)
      {
         // A text element that can take keyboard focus fails this test, while the text box
         // wrapper's test accepts it either way.
         return (
                  //Text that cannot take keyboard focus
                  (element.CurrentControlType == 50020 && element.CurrentIsKeyboardFocusable == 0) ||

                  //Title bar
                  element.CurrentControlType == 50037
               );
      }

      /// <summary>
      /// The value is fixed, so an alternate type name from the dialog monitor has no effect on
      /// labels.
      /// </summary>
      public override string VirtualTargetTypeName
      {
         get
         {
            return LABEL_TARGET_TYPE_NAME;
         }
      }

      public override string GetText(ref ObjectUri o)
      {
         // Returns the UI Automation name rather than using the base class text lookup.
         return this.NativeElement.CurrentName;
      }
   }
}
