/*
 * Presents a Windows Forms ToolBarButton to the virtual control layer as a button. Nearly every
 * member looks up the ObjectUri's Id through the broker, casts the result to ToolBarButton and
 * then reads or writes one property of that button. Geometry comes from the button's Rectangle,
 * which is in the parent toolbar's coordinates; only the screen rectangle is converted. Members
 * that need the parent toolbar return an empty value or do nothing when the button is not placed
 * on a ToolBar. Clicks are routed through the parent toolbar, because the button is not a control
 * of its own.
 */
using System;
using System.Windows.Forms;
using RaltaRix.Translators.DotNet.Virtual;
using RaltaRix.Translators.DotNet.WindowsForms;
using RaltaRix.Virtual.Interfaces;
using Torrovio.Interop;
using Torrovio.Remoting;

namespace RaltaRix.Translators.DotNet.WindowsForms
{
    public class ToolBarButtonTranslator : CVirtualControlTranslator, IVirtualButton

    {
        #region Class [Public] -- Methods

        public ToolBarButtonTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService)
            : base(virtualBroker, invokeManagementService)
        { }

        /// <summary>
        /// Accepts only ToolBarButton instances; null and every other type give false, which makes
        /// the two type-name methods below return empty strings.
        /// </summary>
        public override bool Supports(object o)
        {
            if (o == null) return false;
            if (o is ToolBarButton) return true;

            return false;
        }

        /// <summary>
        /// Returns an assembly-qualified interface name for supported objects and string.Empty
        /// otherwise, so callers can test for an empty string instead of calling Supports first.
        /// </summary>
        public override string VirtualInterfaceTypeName(object o)
        {
            if (Supports(o))
                return "RaltaRix.Virtual.Interfaces.IVirtualButton,RaltaRix.Virtual.Interfaces";

            return string.Empty;
        }

        public override string TargetTypeName(object o)
        {
            if (Supports(o))
                return "RaltaRix.Adapters.Virtual.VirtualTargets.VirtualButton, RaltaRix.Adapters.Virtual";

            return string.Empty;
        }

        #endregion

        #region Class [Public] -- CVirtualControlTranslator implementation

        public override void Attach(ref ObjectUri o)
        {
            //cannot subscribe to the event - nothing to do.
        }

        public override void Detach(ref ObjectUri o)
        {
            //cannot subscribe to the event - nothing to do.
        }

        public override string GetName(ref ObjectUri o)
        {
            // The broker maps the remote Id back to the live object; "as" yields null both for an
            // unknown Id and for an object of another type, and both cases throw
            // ArgumentNullException naming o.
            ToolBarButton control = Broker.GetObjectFromId(o.Id) as ToolBarButton;
            if (control == null) throw new ArgumentNullException("o");

            return control.Name;
        }

        /// <summary>
        /// The Id is the button's position in its parent toolbar's Buttons collection, turned into
        /// a string; for example, the third button gives "2".
        /// </summary>
        public override string GetId(ref ObjectUri o)
        {
            ToolBarButton control = Broker.GetObjectFromId(o.Id) as ToolBarButton;
            if (control == null) throw new ArgumentNullException("o");

            ToolBar parent = control.Parent as ToolBar;
            // A button not yet added to a ToolBar has no index, so an empty string is returned
            // instead of a number.
            if (parent == null) return string.Empty;
            return parent.Buttons.IndexOf(control).ToString();
        }

        public override string GetText(ref ObjectUri o)
        {
            ToolBarButton control = Broker.GetObjectFromId(o.Id) as ToolBarButton;
            if (control == null) throw new ArgumentNullException("o");

            return control.Text;
        }

        public override void SetText(ref ObjectUri o, string value)
        {
            ToolBarButton control = Broker.GetObjectFromId(o.Id) as ToolBarButton;
            if (control == null) throw new ArgumentNullException("o");
            control.Text = value;
        }

        public override System.Drawing.Rectangle GetBounds(ref ObjectUri o)
        {
            ToolBarButton control = Broker.GetObjectFromId(o.Id) as ToolBarButton;
            if (control == null) throw new ArgumentNullException("o");
            return control.Rectangle;
        }

        /// <summary>
        /// Returns the same Rectangle as GetBounds, because the button has no separate client area.
        /// </summary>
        public override System.Drawing.Rectangle GetClientRectangle(ref ObjectUri o)
        {
            ToolBarButton control = Broker.GetObjectFromId(o.Id) as ToolBarButton;
            if (control == null) throw new ArgumentNullException("o");
            return control.Rectangle;
        }

        /// <summary>
        /// Converts the button's top-left corner from toolbar client coordinates to screen
        /// coordinates and keeps its size. For example, a button at (40, 2) sized 23x22 on a
        /// toolbar whose client origin is at screen (100, 200) gives (140, 202, 23, 22).
        /// </summary>
        public override System.Drawing.Rectangle GetScreenRectangle(ref ObjectUri o)
        {
            ToolBarButton control = Broker.GetObjectFromId(o.Id) as ToolBarButton;
            if (control == null) throw new ArgumentNullException("o");
            var parent = control.Parent as ToolBar;
            // Without a parent toolbar there is no coordinate origin to convert from, so an empty
            // rectangle is returned.
            if (parent == null) return System.Drawing.Rectangle.Empty;
            System.Drawing.Point point = parent.PointToScreen(new System.Drawing.Point(control.Rectangle.X, control.Rectangle.Y));
            System.Drawing.Size size = new System.Drawing.Size(control.Rectangle.Width, control.Rectangle.Height);
            return new System.Drawing.Rectangle(point, size);
        }

        /// <summary>
        /// The edge getters read from the toolbar-relative Rectangle: for (40, 2, 23, 22), Top is
        /// 2, Bottom 24, Left 40 and Right 63.
        /// </summary>
        public override int GetTop(ref ObjectUri o)
        {
            ToolBarButton control = Broker.GetObjectFromId(o.Id) as ToolBarButton;
            if (control == null) throw new ArgumentNullException("o");
            return control.Rectangle.Top;
        }

        public override int GetBottom(ref ObjectUri o)
        {
            ToolBarButton control = Broker.GetObjectFromId(o.Id) as ToolBarButton;
            if (control == null) throw new ArgumentNullException("o");
            return control.Rectangle.Bottom;
        }

        public override int GetLeft(ref ObjectUri o)
        {
            ToolBarButton control = Broker.GetObjectFromId(o.Id) as ToolBarButton;
            if (control == null) throw new ArgumentNullException("o");
            return control.Rectangle.Left;
        }

        public override int GetRight(ref ObjectUri o)
        {
            ToolBarButton control = Broker.GetObjectFromId(o.Id) as ToolBarButton;
            if (control == null) throw new ArgumentNullException("o");
            return control.Rectangle.Right;
        }

        public override int GetHeight(ref ObjectUri o)
        {
            ToolBarButton control = Broker.GetObjectFromId(o.Id) as ToolBarButton;
            if (control == null) throw new ArgumentNullException("o");
            return control.Rectangle.Height;
        }

        public override int GetWidth(ref ObjectUri o)
        {
            ToolBarButton control = Broker.GetObjectFromId(o.Id) as ToolBarButton;
            if (control == null) throw new ArgumentNullException("o");
            return control.Rectangle.Width;
        }

        public override bool GetVisible(ref ObjectUri o)
        {
            ToolBarButton control = Broker.GetObjectFromId(o.Id) as ToolBarButton;
            if (control == null) throw new ArgumentNullException("o");
            return control.Visible;
        }

        public override void SetVisible(ref ObjectUri o, bool value)
        {
            ToolBarButton control = Broker.GetObjectFromId(o.Id) as ToolBarButton;
            if (control == null) throw new ArgumentNullException("o");
            control.Visible = value;
        }

        public override bool GetEnabled(ref ObjectUri o)
        {
            ToolBarButton control = Broker.GetObjectFromId(o.Id) as ToolBarButton;
            if (control == null) throw new ArgumentNullException("o");
            return control.Enabled;
        }

        public override void SetEnabled(ref ObjectUri o, bool value)
        {
            ToolBarButton control = Broker.GetObjectFromId(o.Id) as ToolBarButton;
            if (control == null) throw new ArgumentNullException("o");
            control.Enabled = value;
        }

        /// <summary>
        /// Always false, with no broker lookup, so an unknown Id does not throw here.
        /// </summary>
        public override bool GetFocused(ref ObjectUri o)
        {
            return false;
        }

        public override string GetFileReferences(ref ObjectUri o)
        {
            return string.Empty;
        }

        /// <summary>
        /// Same effect as SetVisible(false); Show below matches SetVisible(true).
        /// </summary>
        public override void Hide(ref ObjectUri o)
        {
            ToolBarButton control = Broker.GetObjectFromId(o.Id) as ToolBarButton;
            if (control == null) throw new ArgumentNullException("o");
            control.Visible = false;
        }


        /// <summary>
        /// Builds ToolBarButtonClickEventArgs for this button and hands them to
        /// WinFormsUtils.RaiseEvent together with the parent toolbar and the method name
        /// OnButtonClick, so the toolbar's ButtonClick handlers see the click. If there is no
        /// parent toolbar, the method returns without doing anything.
        /// </summary>
        public override void PerformClick(ref ObjectUri o)
        {
            ToolBarButton control = Broker.GetObjectFromId(o.Id) as ToolBarButton;
            if (control == null) throw new ArgumentNullException("o");
            ToolBar parent = control.Parent as ToolBar;
            if (parent == null) return;
            ToolBarButtonClickEventArgs args = new ToolBarButtonClickEventArgs(control);
            WinFormsUtils.RaiseEvent(parent, "OnButtonClick", args);
        }

        public override void Show(ref ObjectUri o)
        {
            ToolBarButton control = Broker.GetObjectFromId(o.Id) as ToolBarButton;
            if (control == null) throw new ArgumentNullException("o");
            control.Visible = true;
        }

        /// <summary>
        /// Always returns an empty array, whatever the peers, mode and tolerance are.
        /// </summary>
        public override ObjectUri[] GetLabels(ref ObjectUri o, ObjectUri[] peers, LocationMode mode, int tolerance)
        {
            return new ObjectUri[0];
        }

        #endregion
    }
}
