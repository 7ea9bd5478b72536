using System;
using System.Drawing;
using System.Windows.Forms;
using RaltaRix.Virtual.Interfaces;
using RaltaRix.Translators.DotNet.Virtual;
using Torrovio.Interop;
using System.Threading;
using System.Reflection;
using Torrovio.Remoting;
using Torrovio.Scout.Interop;
using Translators.DotNet.Common.Utilities;

namespace RaltaRix.Translators.DotNet.WindowsForms
{
    public class ToolStripItemTranslator : CVirtualControlTranslator
    {
        private delegate void SetTextAsyncDelg(ToolStripItem control, string value);
        private delegate void PerformClickAsyncDelg(ToolStripItem control);

        #region constructor
        public ToolStripItemTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService)
            : base(virtualBroker, invokeManagementService)
        {

        }

        #endregion

        public override bool Supports(object o)
        {
            if (o == null)
            {
                return false;
            }

            if (o is ToolStripItem)
            {
                return true;
            }

            return false;
        }

        public override void Attach(ref ObjectUri o)
        {
        }

        public override void Detach(ref ObjectUri o)
        {
        }

        public override string GetText(ref ObjectUri o)
        {
            ToolStripItem control = Broker.GetObjectFromId(o.Id) as ToolStripItem;
            if (control == null)
                throw new ArgumentNullException("o");
            return control.Text ?? string.Empty;
        }

        public override string GetTextBuffer(ref ObjectUri o, int bufferSize)
        {
            string text = GetText(ref o);
            if (text != null && text.Length > bufferSize)
                return text.Substring(0, bufferSize);
            return text;
        }

        public override void SetText(ref ObjectUri o, string value)
        {
            ToolStripItem control = Broker.GetObjectFromId(o.Id) as ToolStripItem;
            if (control == null)
                throw new ArgumentNullException("o");

            if (Broker.GetDotNetAsyncMethod("ToolStripItemTranslator") == "SetText")
            {
                ScoutInterop.Trace(TraceSource.WindowsTranslators, TraceLevel.Medium, $"ToolStripItem.SetText: Running async, ID={o.Id}");
                SetTextAsync(control, value);
            }
            else
                control.Text = value;
        }

        public override Rectangle GetBounds(ref ObjectUri o)
        {
            ToolStripItem item = Broker.GetObjectFromId(o.Id) as ToolStripItem;
            if (item == null)
                throw new ArgumentNullException("o");
            return item.Bounds;
        }

        public override Rectangle GetClientRectangle(ref ObjectUri o)
        {
            ToolStripItem item = Broker.GetObjectFromId(o.Id) as ToolStripItem;
            if (item == null)
                throw new ArgumentNullException("o");
            return item.Bounds;
        }

        public override Rectangle GetScreenRectangle(ref ObjectUri o)
        {
            ToolStripItem item = Broker.GetObjectFromId(o.Id) as ToolStripItem;
            if (item == null)
                throw new ArgumentNullException("o");

            var toolstrip = item.GetCurrentParent();
            if (toolstrip == null)
                return Rectangle.Empty;

            Point ptScreen = toolstrip.PointToScreen(new Point(item.Bounds.X, item.Bounds.Y));
            Size size = new Size(item.Bounds.Width, item.Bounds.Height);
            return new Rectangle(ptScreen, size);
        }

        public override int GetTop(ref ObjectUri o)
        {
            ToolStripItem item = Broker.GetObjectFromId(o.Id) as ToolStripItem;
            if (item == null)
                throw new ArgumentNullException("o");
            return item.Bounds.Top;
        }

        public override int GetBottom(ref ObjectUri o)
        {
            ToolStripItem item = Broker.GetObjectFromId(o.Id) as ToolStripItem;
            if (item == null)
                throw new ArgumentNullException("o");
            return item.Bounds.Bottom;
        }

        public override int GetLeft(ref ObjectUri o)
        {
            ToolStripItem item = Broker.GetObjectFromId(o.Id) as ToolStripItem;
            if (item == null)
                throw new ArgumentNullException("o");
            return item.Bounds.Left;
        }

        public override string GetName(ref ObjectUri o)
        {
            ToolStripItem item = Broker.GetObjectFromId(o.Id) as ToolStripItem;
            if (item == null)
                throw new ArgumentNullException("o");
            return item.Name;
        }

        public override int GetRight(ref ObjectUri o)
        {
            ToolStripItem item = Broker.GetObjectFromId(o.Id) as ToolStripItem;
            if (item == null)
                throw new ArgumentNullException("o");
            return item.Bounds.Right;
        }

        public override int GetHeight(ref ObjectUri o)
        {
            ToolStripItem item = Broker.GetObjectFromId(o.Id) as ToolStripItem;
            if (item == null)
                throw new ArgumentNullException("o");
            return item.Height;
        }

        public override string GetId(ref ObjectUri o)
        {
            return string.Empty;
        }

        public override void SetHeight(ref ObjectUri o, int value)
        {
            ToolStripItem item = Broker.GetObjectFromId(o.Id) as ToolStripItem;
            if (item == null)
                throw new ArgumentNullException("o");
            item.Height = value;
        }

        public override int GetWidth(ref ObjectUri o)
        {
            ToolStripItem item = Broker.GetObjectFromId(o.Id) as ToolStripItem;
            if (item == null)
                throw new ArgumentNullException("o");
            return item.Width;
        }

        public override void SetWidth(ref ObjectUri o, int value)
        {
            ToolStripItem item = Broker.GetObjectFromId(o.Id) as ToolStripItem;
            if (item == null)
                throw new ArgumentNullException("o");
            item.Width = value;
        }

        public override bool GetVisible(ref ObjectUri o)
        {
            ToolStripItem item = Broker.GetObjectFromId(o.Id) as ToolStripItem;
            if (item == null)
                throw new ArgumentNullException("o");
            return item.Visible;
        }

        public override bool GetEnabled(ref ObjectUri o)
        {
            ToolStripItem item = Broker.GetObjectFromId(o.Id) as ToolStripItem;
            if (item == null)
                throw new ArgumentNullException("o");
            return item.Enabled;
        }

        public override string GetFileReferences(ref ObjectUri o)
        {
            return string.Empty;
        }

        public override void SetEnabled(ref ObjectUri o, bool value)
        {
            ToolStripItem item = Broker.GetObjectFromId(o.Id) as ToolStripItem;
            if (item == null)
                throw new ArgumentNullException("o");
            item.Enabled = value;
        }

        public override bool GetFocused(ref ObjectUri o)
        {
            return false;
        }

        public override void Hide(ref ObjectUri o)
        {
            ToolStripItem control = Broker.GetObjectFromId(o.Id) as ToolStripItem;
            if (control == null)
                throw new ArgumentNullException("o");
            control.Visible = false;
        }

        public override void PerformClick(ref ObjectUri o)
        {
            ToolStripItem control = Broker.GetObjectFromId(o.Id) as ToolStripItem;
            if (control == null)
                throw new ArgumentNullException("o");
            if (Broker.GetDotNetAsyncMethod("ToolStripItemTranslator") == "PerformClick")
            {
                ScoutInterop.Trace(TraceSource.WindowsTranslators, TraceLevel.Medium, $"ToolStripItem.PerformClick: Running async, ID={o.Id}");
                PerformClickAsync(control);
            }
            else
                control.PerformClick();
        }

        public override void PerformDoubleClick(ref ObjectUri o)
        {
            ToolStripItem control = Broker.GetObjectFromId(o.Id) as ToolStripItem;
            if (control == null)
                throw new ArgumentNullException("o");

            var onDoubleClickMethod = typeof(ToolStripItem).GetMethod("OnDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance);
            if (onDoubleClickMethod != null)
                onDoubleClickMethod.Invoke(control, new object[] { EventArgs.Empty });
            else
                ScoutInterop.Trace(TraceSource.WindowsTranslators, TraceLevel.Error, $"OnDoubleClick method not found");
        }

        public override void PerformRightClick(ref ObjectUri o)
        {
            ToolStripItem control = Broker.GetObjectFromId(o.Id) as ToolStripItem;
            if (control == null)
                throw new ArgumentNullException("o");

            MouseDownMouseUp(control, MouseButtons.Right);
        }

        public override void Show(ref ObjectUri o)
        {
            ToolStripItem control = Broker.GetObjectFromId(o.Id) as ToolStripItem;
            if (control == null)
                throw new ArgumentNullException("o");
            control.Visible = true;
        }

        public override void SubscribeToEvents(object o)
        {
            ToolStripItem item = o as ToolStripItem;
            if (item == null)
                return;
            item.Click += new EventHandler(item_Click);
            item.DoubleClick += new EventHandler(item_DoubleClick);
            item.EnabledChanged += new EventHandler(item_EnabledChanged);
            item.VisibleChanged += new EventHandler(item_VisibleChanged);
            item.MouseDown += new MouseEventHandler(item_MouseDown);
            item.MouseUp += new MouseEventHandler(item_MouseUp);
            item.TextChanged += new EventHandler(item_TextChanged);
        }

        public override void UnSubscribeToEvents(object o)
        {
            ToolStripItem item = o as ToolStripItem;
            if (item == null)
                return;
            item.Click -= new EventHandler(item_Click);
            item.DoubleClick -= new EventHandler(item_DoubleClick);
            item.EnabledChanged -= new EventHandler(item_EnabledChanged);
            item.VisibleChanged -= new EventHandler(item_VisibleChanged);
            item.MouseDown -= new MouseEventHandler(item_MouseDown);
            item.MouseUp -= new MouseEventHandler(item_MouseUp);
            item.TextChanged -= new EventHandler(item_TextChanged);
        }

        #region event handlers

        protected virtual void item_TextChanged(object sender, System.EventArgs e)
        {
            ToolStripItem control = sender as ToolStripItem;
            if (control != null)
                ThrowEvent(Broker.GetIdFromObject(control), "TextChanged");
        }

        protected virtual void item_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            ToolStripItem control = sender as ToolStripItem;
            if (control != null)
            {
                var toolstrip = control.GetCurrentParent();
                if (toolstrip != null)
                {
                    MouseButton button = WinFormsUtils.GetMouseButton(e.Button);
                    ThrowMouseEvent(Broker.GetIdFromObject(toolstrip), "MouseUp", button, e.Clicks, e.X, e.Y);
                }

                if (e.Button == MouseButtons.Right)
                    ThrowEvent(Broker.GetIdFromObject(control), "RightClick");
            }
        }

        protected virtual void item_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            ToolStripItem control = sender as ToolStripItem;
            if (control != null)
            {
                var toolstrip = control.GetCurrentParent();
                if (toolstrip != null)
                {
                    MouseButton button = WinFormsUtils.GetMouseButton(e.Button);
                    ThrowMouseEvent(Broker.GetIdFromObject(toolstrip), "MouseDown", button, e.Clicks, e.X, e.Y);
                }
            }
        }

        protected virtual void item_VisibleChanged(object sender, System.EventArgs e)
        {
            ToolStripItem control = sender as ToolStripItem;
            if (control != null)
            {
                if (control.Visible)
                    ThrowEvent(Broker.GetIdFromObject(control), "Shown");
                else
                    ThrowEvent(Broker.GetIdFromObject(control), "Hidden");

                ThrowEvent(Broker.GetIdFromObject(control), "VisibleChanged");
            }
        }

        protected virtual void item_EnabledChanged(object sender, System.EventArgs e)
        {
            ToolStripItem control = sender as ToolStripItem;
            if (control != null)
                ThrowEvent(Broker.GetIdFromObject(control), "EnabledChanged");
        }

        protected virtual void item_DoubleClick(object sender, EventArgs e)
        {
            ToolStripItem control = sender as ToolStripItem;
            if (control != null)
                ThrowEvent(Broker.GetIdFromObject(control), "DoubleClick");
        }

        protected virtual void item_Click(object sender, System.EventArgs e)
        {
            ToolStripItem control = sender as ToolStripItem;
            if (control != null)
                ThrowEvent(Broker.GetIdFromObject(control), "Click");
        }

        #endregion

        #region private methods

        private static void MouseDownMouseUp(ToolStripItem item, MouseButtons button)
        {
            bool mouseDownInvoked = false;

            MethodInfo onMouseDownMethod = typeof(ToolStripItem).GetMethod("OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance);
            if (onMouseDownMethod != null)
            {
                onMouseDownMethod.Invoke(item, new object[] { new MouseEventArgs(button, 1, 1, 1, 0) });
                mouseDownInvoked = true;
            }

            if (mouseDownInvoked)
            {
                onMouseDownMethod = typeof(ToolStripItem).GetMethod("OnMouseUp", BindingFlags.NonPublic | BindingFlags.Instance);
                if (onMouseDownMethod != null)
                    onMouseDownMethod.Invoke(item, new object[] { new MouseEventArgs(button, 1, 1, 1, 0) });
            }
        }

        private void SetTextAsync(ToolStripItem control, string value)
        {
            var toolStrip = GetToolStripControl(control);
            if (toolStrip == null)
            {
                ScoutInterop.Trace(TraceSource.WindowsTranslators, TraceLevel.Warning, $"ToolStripItem.SetTextAsync: Failed to find a usable owner control for {control}. Cannot SetText async");
                return;
            }

            ThreadStart starter = delegate
            {
                toolStrip.BeginInvoke(new SetTextAsyncDelg(SetTextAsyncImpl), new object[] { control, value });
            };

            Thread t = new Thread(starter);
            t.Start();
        }

        private void SetTextAsyncImpl(ToolStripItem control, string value)
        {
            ScoutInterop.Trace(TraceSource.WindowsTranslators, TraceLevel.Debug, "ToolStripItem.SetTextAsyncImpl: Setting text");
            control.Text = value;
        }

        private void PerformClickAsync(ToolStripItem control)
        {
            var toolStrip = GetToolStripControl(control);
            if (toolStrip == null)
            {
                ScoutInterop.Trace(TraceSource.WindowsTranslators, TraceLevel.Error, $"ToolStripItem.PerformClickAsync: PerformClick cannot continue. Failed to find a usable owner control for {control}");
                return;
            }

            ThreadStart starter = delegate
            {
                toolStrip.BeginInvoke(new PerformClickAsyncDelg(PerformClickAsyncImpl), new object[] { control });
            };

            Thread t = new Thread(starter);
            t.Start();
        }

        private ToolStrip GetToolStripControl(ToolStripItem control)
        {
            ToolStrip toolStrip = control.Owner;

            while (toolStrip != null && !toolStrip.IsHandleCreated)
            {
                ScoutInterop.Trace(TraceSource.WindowsTranslators, TraceLevel.Medium, $"ToolStripItem.PerformClickAsync: Handle is not created for ToolStripItem owner: {toolStrip}");
                ToolStripDropDown dropDown = toolStrip as ToolStripDropDown;
                if (dropDown != null)
                {
                    var ownerItem = dropDown.OwnerItem;
                    toolStrip = ownerItem?.Owner;
                    if (toolStrip != null)
                        ScoutInterop.Trace(TraceSource.WindowsTranslators, TraceLevel.Medium, $"ToolStripItem.PerformClickAsync: Moving up a level to the next owner control: {toolStrip}");
                }
                else
                {
                    toolStrip = null;
                    break;
                }
            }

            return toolStrip;
        }

        private void PerformClickAsyncImpl(ToolStripItem control)
        {
            try
            {
                ScoutInterop.Trace(TraceSource.WindowsTranslators, TraceLevel.Debug, "ToolStripItem.PerformClickAsyncImpl: Performing the click");
                control.PerformClick();
            }
            catch (Exception ex)
            {
                ScoutInterop.TraceException(TraceSource.WindowsTranslators, ex);
            }
        }
        #endregion
    }
}
