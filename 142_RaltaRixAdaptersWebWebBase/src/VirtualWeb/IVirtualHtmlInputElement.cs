using System;
using System.Runtime.InteropServices;
using RaltaRix.Virtual.Interfaces;

namespace RaltaRix.Virtual.Web.Interfaces
{
    /// <summary>
    /// An input element.
    /// </summary>
    [ComVisible(true)]
    public interface IVirtualHtmlInputElement : IVirtualHtmlElement
    {
        string GetAlignment(ref ObjectUri o);
        void SetAlignment(ref ObjectUri o, string value);
        string GetAlternateText(ref ObjectUri o);
        void SetAlternateText(ref ObjectUri o, string value);
        bool GetChecked(ref ObjectUri o);
        void SetChecked(ref ObjectUri o, bool value);
        bool GetDefaultChecked(ref ObjectUri o);
        void SetDefaultChecked(ref ObjectUri o, bool value);
        string GetDefaultValue(ref ObjectUri o);
        void SetDefaultValue(ref ObjectUri o, string value);
        int GetHorizontalSpace(ref ObjectUri o);
        void SetHorizontalSpace(ref ObjectUri o, int value);
        int GetMaxLength(ref ObjectUri o);
        void SetMaxLength(ref ObjectUri o, int value);
        bool GetReadOnly(ref ObjectUri o);
        void SetReadOnly(ref ObjectUri o, bool value);
        int GetInputSize(ref ObjectUri o);
        void SetInputSize(ref ObjectUri o, int value);
        string GetInputType(ref ObjectUri o);
        string GetValue(ref ObjectUri o);
        void SetValue(ref ObjectUri o, string value);
        int GetVerticalSpace(ref ObjectUri o);
        void SetVerticalSpace(ref ObjectUri o, int value);
        string GetHtmlName(ref ObjectUri o);
        void SetHtmlName(ref ObjectUri o, string value);
        string GetSource(ref ObjectUri o);
        void SetSource(ref ObjectUri o, string value);
        string GetUseMap(ref ObjectUri o);
    }
}
