/*
 * Declares the contract every HTML element target shares, joining the web object, target and
 * control interfaces with DOM access. Members read and write an element's text, markup,
 * attributes, visibility and geometry, reach related elements through VirtualHtmlCollection
 * results, and simulate input through the PerformClick2, PerformDoubleClick2 and
 * PerformRightClick2 families. Each family has four overloads that combine optional x and y
 * coordinates with an optional SimulateKey array of modifier keys. NativeElement exposes the
 * underlying IVirtualHtmlElement, and GetXpathSelector takes the same interface type as the parent
 * a selector is built relative to.
 */
using System;
using System.Drawing;
using RaltaRix.Adapters.Web.WebBase.Targets;

namespace RaltaRix.Adapters.Web.WebBase.IHtmlTargets
{
    /// <summary>
    /// Common members of all HTML element targets.
    /// </summary>
    public interface IHtmlElementTarget : IWebObject, ICommonWebTarget, ITarget, ITargetBase, IComparable, RaltaRix.Adapters.Targets.IControlTarget, RaltaRix.Adapters.Targets.IBasicControlTarget
    {
        int Index { get; }

        string InnerText { get; set; }

        string InnerHtml { get; set; }

        string Name { get; set; }

        string OuterHtml { get; set; }

        Rectangle Rectangle { get; }

        VirtualHtmlElementTarget StructuredDataParent { get; }

        string Value { get; set; }

        bool Visible { get; set; }

        VirtualHtmlCollection All { get; }

        VirtualHtmlCollection Children { get; }

        Point FormLocation { get; }

        RaltaRix.Virtual.Web.Interfaces.IVirtualHtmlElement NativeElement { get; }

        void ActivateTab();

        string GetAttribute(string attributeName);

        void SetAttribute(string attributeName, string value);

        string GenerateControlName();

        string GetXpathSelector(RaltaRix.Virtual.Web.Interfaces.IVirtualHtmlElement relativeParent);

        string ExtractTabularData(string rowQuery, string[] columns, string[] selectors, string[] queries);

        void RemoveFocus();

        void RaiseEvent(HtmlEvent htmlEvent);

        /// <summary>
        /// Takes an array of HtmlEvent2 values, unlike the overload above, which takes a single
        /// HtmlEvent.
        /// </summary>
        void RaiseEvent(HtmlEvent2[] htmlEvent);

        void ScrollIntoView(bool alignWithTop);

        void SetPropertyDescriptor(string propertyName, string propertyValue);

        void PerformClick2();

        /// <summary>
        /// The x and y overloads give a position for the click; overloads without them pass none,
        /// and overloads without simulateKeys pass no modifier keys.
        /// </summary>
        void PerformClick2(int x, int y);

        void PerformClick2(SimulateKey[] simulateKeys);

        void PerformClick2(int x, int y, SimulateKey[] simulateKeys);

        void PerformDoubleClick2();

        void PerformDoubleClick2(int x, int y);

        void PerformDoubleClick2(SimulateKey[] simulateKeys);

        void PerformDoubleClick2(int x, int y, SimulateKey[] simulateKeys);

        void PerformRightClick2();

        void PerformRightClick2(int x, int y);

        void PerformRightClick2(SimulateKey[] simulateKeys);

        void PerformRightClick2(int x, int y, SimulateKey[] simulateKeys);

        VirtualHtmlCollection GetAncestry();

        event EventHandler FocusIn;

        event EventHandler FocusOut;
    }
}
