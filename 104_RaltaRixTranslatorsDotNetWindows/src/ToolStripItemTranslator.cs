using System;
using System.Drawing;
using RaltaRix.Translators.DotNet.Virtual;
using RaltaRix.Virtual.Interfaces;
using Torrovio.Interop;
using Torrovio.Remoting;
using System.Threading;
using System.Windows.Forms;

namespace RaltaRix.Translators.DotNet.WindowsForms
{
    using TraceLevel = Torrovio.Interop.TraceLevel;
    /// <summary>
    /// Base wrapper for System.Windows.Forms.ToolStripItem.
    /// </summary>
    public class ToolStripItemTranslator : CVirtualControlTranslator
    {
        /// <summary>
        /// Default constructor for ToolStripItemTranslator
        /// </summary>
        public ToolStripItemTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService) : base(virtualBroker, invokeManagementService)
        {
        }

        /// <summary>
        /// Indicates whether the wrapper supports the requested object type.
        /// </summary>
        /// <param name="o">The requested object type.</param>
        /// <returns>True if the object type is supported; otherwise, false.</returns>
        public override bool Supports(object o)
        {
            if (o == null) return false;
            if (o is System.Windows.Forms.ToolStripItem) return true;
            return false;
        }

        /// <summary>
        /// Adds valuable functionality designed to be used post-wrap.
        /// </summary>
        /// <param name="o"></param>
        public override void Attach(ref ObjectUri o)
        {
        }

        /// <summary>
        /// Removes any valuable functionality added during the call to Attach.
        /// </summary>
        /// <param name="o"></param>
        public override void Detach(ref ObjectUri o)
        {
        }

        /// <summary>
        /// Get text from the Item
        /// </summary>
        /// <param name="o">Object Uri</param>
        /// <returns>Item text; otherwise, empty string.</returns>
        public override string GetText(ref ObjectUri o)
        {
            ToolStripItem item = Broker.GetObjectFromId(o.Id) as ToolStripItem;
            if (item == null) throw new System.ArgumentNullException("o");

            return item.Text ?? string.Empty;
        }

        /// <summary>
        /// Get text from the Item.
        /// </summary>
        /// <param name="o">Object Uri</param>
        /// <param name="bufferSize">The maximum buffer size of the wrapped text.</param>
        /// <returns>Item text (truncated if needed).</returns>
        public override string GetTextBuffer(ref ObjectUri o, int bufferSize)
        {
            // Read the text of the Item:
            string text = GetText(ref o);
            if (text != null && text.Length > bufferSize)
                return text.Substring(0, bufferSize);

            return text;
        }

        /// <summary>
        /// Set text to the Item
        /// </summary>
        /// <param name="o">Object Uri</param>
        /// <param name="value">The value to populate the Item with.</param>
        public override void SetText(ref ObjectUri o, string value)
        {
            ToolStripItem item = Broker.GetObjectFromId(o.Id) as ToolStripItem;
            if (item == null) throw new System.ArgumentNullException("o");

            // Check for special handling
            if (Broker.GetDotNetAsyncMethod("ToolStripItemTranslator") == "SetText")
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose,
                    $"ToolStripItem.SetText: Running async, ID={o.Id}");
                SetTextAsync(item, value);
                return;
            }

            item.Text = value;
        }

        /// <summary>
        /// Gets the Item rectangle.
        /// </summary>
        /// <param name="o">Object Uri</param>
        /// <returns>The Item rectangle.</returns>
        public override Rectangle GetBounds(ref ObjectUri o)
        {
            ToolStripItem item = Broker.GetObjectFromId(o.Id) as ToolStripItem;
            if (item == null) throw new System.ArgumentNullException("o");
            return item.Bounds;
        }

        /// <summary>
        /// Retrieve the client rectangle of the Item
        /// </summary>
        /// <param name="o">Object Uri</param>
        /// <returns>Returns the Items client rectangle.</returns>
        public override Rectangle GetClientRectangle(ref ObjectUri o)
        {
            ToolStripItem item = Broker.GetObjectFromId(o.Id) as ToolStripItem;
            if (item == null) throw new System.ArgumentNullException("o");

            return item.Bounds; // ToolStripItem does NOT have ClientRectangle, just Bounds; So, return the Bounds
        }

        /// <summary>
        /// Retrieve the rectangle of the Item in the desktop
        /// </summary>
        /// <param name="o">Object Uri</param>
        /// <returns>Returns the screen rectangle.</returns>
        public override Rectangle GetScreenRectangle(ref ObjectUri o)
        {
            ToolStripItem item = Broker.GetObjectFromId(o.Id) as ToolStripItem;
            if (item == null) throw new System.ArgumentNullException("o");

            ToolStrip parent = item.GetCurrentParent();
            if (parent == null) return Rectangle.Empty;

            Point clientToScreenLocation = parent.PointToScreen(new Point(item.Bounds.X, item.Bounds.Y));
            Size size = new Size(item.Bounds.Width, item.Bounds.Height);
            return new Rectangle(clientToScreenLocation, size); // ToolStripItem does not have ClientSize, so we use width/height of the Bounds
        }

        /// <summary>
        /// Gets the top edge.
        /// </summary>
        /// <param name="o">Object Uri</param>
        /// <returns>The y-coordinate of the top edge.</returns>
        public override int GetTop(ref ObjectUri o)
        {
            ToolStripItem item = Broker.GetObjectFromId(o.Id) as ToolStripItem;
            if (item == null) throw new System.ArgumentNullException("o");

            return item.Bounds.Top;
        }

        /// <summary>
        /// Gets the bottom edge.
        /// </summary>
        /// <param name="o">Object Uri</param>
        /// <returns>The y-coordinate of the bottom edge.</returns>
        public override int GetBottom(ref ObjectUri o)
        {
            ToolStripItem item = Broker.GetObjectFromId(o.Id) as ToolStripItem;
            if (item == null) throw new System.ArgumentNullException("o");

            return item.Bounds.Bottom;
        }

        /// <summary>
        /// Gets the left edge.
        /// </summary>
        /// <param name="o">Object Uri</param>
        /// <returns>The x-coordinate of the left edge.</returns>
        public override int GetLeft(ref ObjectUri o)
        {
            ToolStripItem item = Broker.GetObjectFromId(o.Id) as ToolStripItem;
            if (item == null) throw new System.ArgumentNullException("o");

            return item.Bounds.Left;
        }

        /// <summary>
        /// Gets the item name.
        /// </summary>
        /// <param name="o">Object Uri</param>
        /// <returns>The item's Name.</returns>
        public override string GetName(ref ObjectUri o)
        {
            ToolStripItem item = Broker.GetObjectFromId(o.Id) as ToolStripItem;
            if (item == null) throw new System.ArgumentNullException("o");

            return item.Name;
        }

        /// <summary>
        /// Gets the right Item edge..
        /// </summary>
        /// <param name="o">Object Uri</param>
        /// <returns>The x-coordinate of the right edge.</returns>
        public override int GetRight(ref ObjectUri o)
        {
            ToolStripItem item = Broker.GetObjectFromId(o.Id) as ToolStripItem;
            if (item == null) throw new System.ArgumentNullException("o");

            return item.Bounds.Right;
        }

        /// <summary>
        /// Gets the Item height.
        /// </summary>
        /// <param name="o">Object Uri</param>
        /// <returns>Height value.</returns>
        public override int GetHeight(ref ObjectUri o)
        {
            ToolStripItem item = Broker.GetObjectFromId(o.Id) as ToolStripItem;
            if (item == null) throw new System.ArgumentNullException("o");

            return item.Height;
        }

        /// <summary>
        /// Gets the Item unique id.
        /// </summary>
        /// <param name="o">Object Uri</param>
        /// <returns>The Unique ID.</returns>
        public override string GetId(ref ObjectUri o)
        {
            return string.Empty;
        }

        /// <summary>
        /// Sets the Item height.
        /// </summary>
        /// <param name="o">Object Uri</param>
        /// <param name="value">Height value.</param>
        public override void SetHeight(ref ObjectUri o, int value)
        {
            ToolStripItem item = Broker.GetObjectFromId(o.Id) as ToolStripItem;
            if (item == null) throw new System.ArgumentNullException("o");
            item.Height = value;
        }

        /// <summary>
        /// Gets the Item width.
        /// </summary>
        /// <param name="o">Object Uri</param>
        /// <returns>Width value.</returns>
        public override int GetWidth(ref ObjectUri o)
        {
            ToolStripItem item = Broker.GetObjectFromId(o.Id) as ToolStripItem;
            if (item == null) throw new System.ArgumentNullException("o");

            return item.Width;
        }

        /// <summary>
        /// Sets the Item width.
        /// </summary>
        /// <param name="o">Object Uri</param>
        /// <param name="value">Width value.</param>
        public override void SetWidth(ref ObjectUri o, int value)
        {
            ToolStripItem item = Broker.GetObjectFromId(o.Id) as ToolStripItem;
            if (item == null) throw new System.ArgumentNullException("o");
            item.Width = value;
        }

        /// <summary>
        /// Gets a value indicating whether the Item is visible
        /// </summary>
        /// <param name="o">Object Uri</param>
        /// <returns>true if the Item is visible, false otherwise.</returns>
        public override bool GetVisible(ref ObjectUri o)
        {
            ToolStripItem item = Broker.GetObjectFromId(o.Id) as ToolStripItem;
            if (item == null) throw new System.ArgumentNullException("o");

            return item.Visible;
        }

        /// <summary>
        /// Gets a value indicating whether the Item is enabled
        /// </summary>
        /// <param name="o">Object Uri</param>
        /// <returns>true if the Item is enabled; false otherwise.</returns>
        public override bool GetEnabled(ref ObjectUri o)
        {
            ToolStripItem item = Broker.GetObjectFromId(o.Id) as ToolStripItem;
            if (item == null) throw new System.ArgumentNullException("o");

            return item.Enabled;
        }

        /// <summary>
        /// Gets a string containing a semi-colon separated list of reference
        /// paths to required type assemblies for this control.
        /// </summary>
        /// <param name="o"></param>
        /// <returns>An empty string if all references are within the GAC or
        /// Windows./Global assembly cache. Otherwise, a semi-colon
        /// separated list of file paths where the relevant assemblies
        /// referenced by this control can be found.</returns>
        public override string GetFileReferences(ref ObjectUri o)
        {
            return string.Empty;
        }

        /// <summary>
        /// Sets the Item enable state 
        /// </summary>
        /// <param name="o">Object Uri</param>
        /// <param name="value">true if the Item should be enabled; false otherwise.</param>
        public override void SetEnabled(ref ObjectUri o, bool value)
        {
            ToolStripItem item = Broker.GetObjectFromId(o.Id) as ToolStripItem;
            if (item == null) throw new System.ArgumentNullException("o");

            item.Enabled = value;
        }

        /// <summary>
        /// Gets a value indicating whether this item has input focus.
        /// </summary>
        /// <param name="o">Object Uri</param>
        /// <returns>true if the item has input focus, false otherwise.</returns>
        public override bool GetFocused(ref ObjectUri o)
        {
            return false;
        }

        /// <summary>
        /// Make item invisible.
        /// </summary>
        /// <param name="o">Object Uri</param>
        public override void Hide(ref ObjectUri o)
        {
            ToolStripItem item = Broker.GetObjectFromId(o.Id) as ToolStripItem;
            if (item == null) throw new System.ArgumentNullException("o");
            item.Visible = false;
        }

        /// <summary>
        /// Perform the Item 'Click'
        /// </summary>
        /// <param name="o">Object Uri</param>
        public override void PerformClick(ref ObjectUri o)
        {
            ToolStripItem item = Broker.GetObjectFromId(o.Id) as ToolStripItem;
            if (item == null) throw new System.ArgumentNullException("o");

            if (Broker.GetDotNetAsyncMethod("ToolStripItemTranslator") == "PerformClick")
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose,
                    $"ToolStripItem.PerformClick: Running async, ID={o.Id}");
                PerformClickAsync(item);
                return;
            }
            item.PerformClick();
        }

        /// <summary>
        /// Perform the Item 'Double Click'
        /// </summary>
        /// <param name="o">Object Uri</param>
        public override void PerformDoubleClick(ref ObjectUri o)
        {
            ToolStripItem wrappedObject = Broker.GetObjectFromId(o.Id) as ToolStripItem;
            if (wrappedObject == null) throw new System.ArgumentNullException("o");

            // ToolStripItem doesn't have OnDoubleClick as public, so we'll use reflection
            System.Reflection.MethodInfo onDoubleClickMethod = typeof(ToolStripItem).GetMethod("OnDoubleClick",
                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

            if (onDoubleClickMethod != null)
            {
                onDoubleClickMethod.Invoke(wrappedObject, new object[] { EventArgs.Empty });
            }
            else
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, "OnDoubleClick method not found");
            }
        }

        /// <summary>
        /// RaltaRix Virtual Interface -
        /// Perform the object 'RightClick'
        /// </summary>
        /// <param name="o">Object Uri</param>
        public override void PerformRightClick(ref ObjectUri o)
        {
            ToolStripItem item = Broker.GetObjectFromId(o.Id) as ToolStripItem;
            if (item == null) throw new System.ArgumentNullException("o");

            MouseDownMouseUp(item, MouseButtons.Right);
        }

        /// <summary>
        /// Make item visible
        /// </summary>
        /// <param name="o">Object Uri</param>
        public override void Show(ref ObjectUri o)
        {
            ToolStripItem item = Broker.GetObjectFromId(o.Id) as ToolStripItem;
            if (item == null) throw new System.ArgumentNullException("o");
            item.Visible = true;
        }

        /// <summary>
        /// Subscribe to the relevant events for this component. Only implement for
        /// wrappers that support eventing. When events are raised, notify CAst by call
        /// broker.ThrowEvent().
        /// </summary>
        /// <param name="o">The object to subscribe to. 
        /// This object will always be of a type supported by the Wrapper.</param>
        public override void SubscribeToEvents(object o)
        {
            ToolStripItem item = o as ToolStripItem;
            if (item == null) return;

            item.Click += new EventHandler(this.item_Click);
            item.DoubleClick += new EventHandler(item_DoubleClick);
            item.EnabledChanged += new EventHandler(item_EnabledChanged);
            item.VisibleChanged += new EventHandler(item_VisibleChanged);
            item.MouseDown += new MouseEventHandler(item_MouseDown);
            item.MouseUp += new MouseEventHandler(item_MouseUp);
            item.TextChanged += new EventHandler(item_TextChanged);
        }

        /// <summary>
        /// Unsubscribe from the relevant events for this component.
        /// </summary>
        /// <param name="o">The object to unsubscribe from.</param>
        public override void UnSubscribeToEvents(object o)
        {
            ToolStripItem item = o as ToolStripItem;
            if (item == null) return;

            item.Click -= new EventHandler(this.item_Click);
            item.DoubleClick -= new EventHandler(item_DoubleClick);
            item.EnabledChanged -= new EventHandler(item_EnabledChanged);
            item.VisibleChanged -= new EventHandler(item_VisibleChanged);
            item.MouseDown -= new MouseEventHandler(item_MouseDown);
            item.MouseUp -= new MouseEventHandler(item_MouseUp);
            item.TextChanged -= new EventHandler(item_TextChanged);
        }

        /// <summary>
        /// Occurs when the value of the Text property changes.
        /// </summary>
        protected virtual void item_TextChanged(object sender, EventArgs e)
        {
            ToolStripItem item = sender as ToolStripItem;
            if (item != null)
            {
                ThrowEvent(Broker.GetIdFromObject(item), "TextChanged");
            }
        }

        /// <summary>
        /// Occurs when a mouse-up event occurs or after a drop-down item is closed.
        /// </summary>
        protected virtual void item_MouseUp(object sender, MouseEventArgs e)
        {
            ToolStripItem item = sender as ToolStripItem;
            if (item != null)
            {
                ToolStrip parent = item.GetCurrentParent();
                if (parent != null)
                {
                    MouseButton button = WinFormsUtils.GetMouseButton(e.Button);
                    ThrowMouseEvent(Broker.GetIdFromObject(parent), "MouseUp", button, e.Clicks, e.X, e.Y);
                }

                if (e.Button == MouseButtons.Right)
                {
                    ThrowEvent(Broker.GetIdFromObject(item), "RightClick");
                }
            }
        }

        /// <summary>
        /// Occurs when a mouse-down event occurs.
        /// </summary>
        protected virtual void item_MouseDown(object sender, MouseEventArgs e)
        {
            ToolStripItem item = sender as ToolStripItem;
            if (item != null)
            {
                ToolStrip parent = item.GetCurrentParent();
                if (parent != null)
                {
                    MouseButton button = WinFormsUtils.GetMouseButton(e.Button);
                    ThrowMouseEvent(Broker.GetIdFromObject(parent), "MouseDown", button, e.Clicks, e.X, e.Y);
                }
            }
        }

        /// <summary>
        /// Occurs when the control becomes visible or invisible.
        /// </summary>
        protected virtual void item_VisibleChanged(object sender, EventArgs e)
        {
            ToolStripItem item = sender as ToolStripItem;
            if (item != null)
            {
                if (item.Visible)
                {
                    ThrowEvent(Broker.GetIdFromObject(item), "Shown");
                }
                else
                {
                    ThrowEvent(Broker.GetIdFromObject(item), "Hidden");
                }

                ThrowEvent(Broker.GetIdFromObject(item), "VisibleChanged");
            }
        }

        /// <summary>
        /// Occurs when the item is enabled.
        /// </summary>
        protected virtual void item_EnabledChanged(object sender, EventArgs e)
        {
            ToolStripItem item = sender as ToolStripItem;
            if (item != null)
            {
                ThrowEvent(Broker.GetIdFromObject(item), "EnabledChanged");
            }
        }

        /// <summary>
        /// Occurs when the item is double-clicked.
        /// </summary>
        protected virtual void item_DoubleClick(object sender, EventArgs e)
        {
            ToolStripItem button = sender as ToolStripItem;
            if (button != null)
            {
                ThrowEvent(Broker.GetIdFromObject(button), "DoubleClick");
            }
        }

        /// <summary>
        /// Occurs when the item is clicked.
        /// </summary>
        protected virtual void item_Click(object sender, EventArgs e)
        {
            ToolStripItem button = sender as ToolStripItem;
            if (button != null)
            {
                ThrowEvent(Broker.GetIdFromObject(button), "Click");
            }
        }

        private delegate void PerformClickAsyncDelg(ToolStripItem control);

        /// <summary>
        /// Raises mouse down and then mouse up on the item for the given button.
        /// </summary>
        private static void MouseDownMouseUp(ToolStripItem item, MouseButtons button)
        {
            bool success = false;

            // Invokes OnMouseDown(MouseEventArgs) via reflection:
            System.Reflection.MethodInfo onMouseDownMethod = typeof(ToolStripItem).GetMethod("OnMouseDown",
                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

            if (onMouseDownMethod != null)
            {
                onMouseDownMethod.Invoke(item, new object[] { new MouseEventArgs(button, 1, 1, 1, 0) });
                success = true;
            }

            if (success)
            {
                // Invokes OnMouseUp(MouseEventArgs) via reflection:
                onMouseDownMethod = typeof(ToolStripItem).GetMethod("OnMouseUp",
                    System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

                if (onMouseDownMethod != null)
                {
                    onMouseDownMethod.Invoke(item, new object[] { new MouseEventArgs(button, 1, 1, 1, 0) });
                }
            }
        }

        private delegate void SetTextAsyncDelg(ToolStripItem control, string value);

        /// <summary>
        /// Sets the text asynchronously on the UI thread of the item's owner strip.
        /// </summary>
        private void SetTextAsync(ToolStripItem control, string value)
        {
            var ownerStrip = GetToolStripControl(control);
            if (ownerStrip == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning,
                    $"ToolStripItem.SetTextAsync: Failed to find a usable owner control for {control}. Cannot SetText async");
                return;
            }

            // Host in a thread to avoid the almost certain chance of deadlock if we BeginInvoke against the UI thread
            //  using the ToolStripItems owner strip:
            var t = new Thread(() => {
                // BeginInvoke against the UI thread of the owner strip
                ownerStrip.BeginInvoke(
                    new SetTextAsyncDelg(SetTextAsyncImpl),
                    new object[] { control, value });
            });
            t.Start();
        }

        /// <summary>
        /// Implementation of the SetText
        /// </summary>
        private void SetTextAsyncImpl(ToolStripItem control, string value)
        {
            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, 
                    "ToolStripItem.SetTextAsyncImpl: Setting text");
            control.Text = value;
        }

        ///<summary>Invokes PerformClick Asynchronously.</summary> 
        private void PerformClickAsync(ToolStripItem control)
        {
            // If we don't yet have a handle, walk up the owner chain:
            var toolStrip = GetToolStripControl(control);
            if (toolStrip == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, 
                    $"ToolStripItem.PerformClickAsync: PerformClick cannot continue. Failed to find a usable owner control for {control}");
                return;
            }

            // Host in a thread to avoid the almost certain chance of deadlock if we BeginInvoke against the UI thread
            //  using the MenuStrip:
            var t = new Thread(() =>
            {
                toolStrip.BeginInvoke(
                    new PerformClickAsyncDelg(PerformClickAsyncImpl),
                    new object[] { control });
            });
            t.Start();
        }

        private ToolStrip GetToolStripControl(ToolStripItem control)
        {
            var owner = control.Owner;
            while (owner is not null && !owner.IsHandleCreated)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, 
                    $"ToolStripItem.PerformClickAsync: Handle is not created for ToolStripItem owner: {owner}");
                if (owner is ToolStripDropDown dropDown)
                {
                    owner = dropDown.OwnerItem?.Owner;
                    if (owner is not null)
                    {
                        ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, 
                            $"ToolStripItem.PerformClickAsync: Moving up a level to the next owner control: {owner}");
                    }

                    continue;
                }

                owner = null;
                break;
            }

            return owner;
        }

        /// <summary>
        /// Implementation of perform click
        /// </summary>
        private void PerformClickAsyncImpl(ToolStripItem control)
        {
            try
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, 
                    $"ToolStripItem.PerformClickAsyncImpl: Performing the click");
                control.PerformClick();
            }
            catch (Exception ex)
            {
                ScoutInterop.TraceException(TraceSource.Framework, ex);
            }
        }
    }
}
