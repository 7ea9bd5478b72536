/*
 * Wraps text and edit elements as virtual text boxes. Text length and appending are both built on
 * the base class text getter and setter.
 */
using System;
using Torrovio.UIAutomation.DialogMonitoring;
using RaltaRix.Adapters.Windows;
using Torrovio.Remoting;
using RaltaRix.Virtual.Interfaces;

namespace Torrovio.UIAutomation.ControlWrappers
{
   internal class UIAutomationTextBoxWrapper : UIAutomationControlWrapper, IVirtualTextBox
   {
      const string TEXT_TARGET_TYPE_NAME = "RaltaRix.Adapters.Virtual.VirtualTargets.VirtualTextBox";

      internal UIAutomationTextBoxWrapper(UIAutomationClient.IUIAutomationElement element, IpcUri parentUri, UIAutomationDialogMonitor dialogMonitor, IWindowsAdapter adapter)
         : base(element, parentUri, dialogMonitor, adapter)
      { }
      public static bool CanWrapElement(UIAutomationClient.IUIAutomationElement element)
      {
         // A text element matches here whether or not it can take focus. So a non-focusable text
         // element meets both this test and the label wrapper's test.
         return (
                  //Text or edit control
                  element.CurrentControlType == 50020 || element.CurrentControlType == 50004
               );
      }

      public bool GetIsPassword(ref ObjectUri o)
      {
         throw new NotImplementedException();
      }
      public void SetIsPassword(ref ObjectUri o, bool value)
      {
         throw new NotImplementedException();
      }
      public char GetPasswordChar(ref ObjectUri o)
      {
         throw new NotImplementedException();
      }
      public void SetPasswordChar(ref ObjectUri o, char value)
      {
         throw new NotImplementedException();
      }
      public int GetMaxLength(ref ObjectUri o)
      {
         throw new NotImplementedException();
      }
      public void SetMaxLength(ref ObjectUri o, int value)
      {
         throw new NotImplementedException();
      }
      public bool GetReadOnly(ref ObjectUri o)
      {
         throw new NotImplementedException();
      }
      public void SetReadOnly(ref ObjectUri o, bool value)
      {
         throw new NotImplementedException();
      }

      public int GetTextLength(ref ObjectUri o)
      {
         // The length is taken from text read fresh from the element, so it reflects changes made
         // outside this wrapper.
         return this.GetText(ref o).Length;
      }
      public void AppendText(ref ObjectUri o, string text)
      {
         // Reading and writing are two separate calls. For example, current text "abc" with "de"
         // appended sets "abcde", and any change made to the element between the two calls is
         // overwritten.
         var currText = this.GetText(ref o);
         this.SetText(ref o, currText + text);
      }
      public void Clear(ref ObjectUri o)
      {
         throw new NotImplementedException();
      }

      public override string VirtualTargetTypeName
      {
         get
         {
            // The value is fixed, overriding any type name the constructor chose.
            return TEXT_TARGET_TYPE_NAME;
         }
      }
   }
}
