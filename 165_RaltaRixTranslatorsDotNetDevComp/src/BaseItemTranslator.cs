/*
 * Exposes a DevComponents BaseItem to the virtual-control layer by reading and writing its
 * properties by name through Utilities, never through a compiled reference to the item type. Every
 * public accessor takes an ObjectUri and first resolves it to the live item through VerifyBaseItem
 * and the broker. It then reads one property, or a property of a property such as Bounds then
 * Bottom, and unboxes the result to the return type. A missing id, a failed lookup or a null value
 * is traced with the method and property names and then raised as ArgumentNullException naming
 * "o", except in GetScreenRectangle, which returns Rectangle.Empty instead. Supports decides which
 * objects this translator is used for, and subclasses such as ButtonItemTranslator reuse all of
 * these accessors.
 */
#region Using Directives

using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

using Torrovio;
using Torrovio.Interop;
using Torrovio.Remoting;

using RaltaRix.Virtual.Interfaces;

using Translators.DotNet.Common;

using RaltaRix.Translators.DotNet.Virtual;

#endregion

namespace RaltaRix.Translators.DotNet.DevComponents
{
    using TraceLevel = Torrovio.Interop.TraceLevel;
    #region BaseItemTranslator

    /// <summary>
    /// Translator for DevComponents BaseItem class, provides shared functionality for
    /// DevComponents Button, label etc.
    /// </summary>
    public class BaseItemTranslator : CVirtualControlTranslator
    {
        #region Constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="virtualBroker">a reference to the library's translator broker.</param>
        /// <param name="invokeManagementService">An <see cref="IInvokeManagementService"/> to send resultant <see cref="Tracepoint"/>
        /// adapter messages to the invoke client.</param>
        public BaseItemTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService) : base(virtualBroker, invokeManagementService)
        {
        }

        #endregion

        #region Constants
        /// <summary>
        /// Constant for Translator field, used by Scout tracing.
        /// </summary>
        private const string TRANSLATOR = "BaseItemTranslator";

        /// <summary>
        /// class name
        /// </summary>
        private const string BASE_ITEM_CLASS = "DevComponents.DotNetBar.BaseItem";

        /// <summary>
        /// log error for failing to get some information
        /// </summary>
        private const string LOG_MESSAGE_FAILED_TO_GET = "BaseItemTranslator.{0}: Failed to get {1}";

        #endregion
        #region VirtualControl Implementation

        #region Supports
        /// <summary>
        /// this Boolean checks to see if the Object's type matches this
        /// translator's <see cref="BASE_ITEM_CLASS"> class name.
        /// </summary>
        /// <param name="o">dot net object</param>
        /// <returns>true if supported.</returns>
        public override bool Supports(object o)
        {
            // do our check based on info we can't get in a post mortem Assembly scan (so we can't use reflection
            // metadata) - w/p to determine if this is a DevComponnts item
            if (o == null)
            {
                // A null object is traced at verbose level and reported as unsupported instead of
                // throwing, so callers can probe any value without a guard.
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose,
                   TRANSLATOR + ".Supports: o is null");

                return false;
            }

            // dynamic cast - and tell caller yes we support only if not null and class name for RaltaRix target matches our name
            if (o.GetType().ToString().Equals(BASE_ITEM_CLASS))
            {
                // The match compares the full runtime type name exactly, so an object whose
                // runtime type derives from BaseItem has a different name and is not claimed here.
                // That leaves such types to their own translators. The trace records the type and
                // the module it was loaded from.
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose,
                    string.Format("{0}.Supports: {1} in {2}", BaseItemTranslator.TRANSLATOR, o.GetType(), o.GetType().Module.Name));

                return true;
            }
            else
            {
                return false;
            }
        }


        #endregion

        #region Attach
        /// <summary>
        /// <see cref="IVirtualControl.Attach"/>
        /// </summary>
        /// <param name="o">virtual object's id</param>
        public override void Attach(ref ObjectUri o)
        {
            // no-op - do not even rebind the dotnet id
        }
        #endregion

        #region Detach

        /// <summary>
        /// <see cref="IVirtualControl.Detach"/>
        /// </summary>
        /// <param name="o"></param>
        public override void Detach(ref ObjectUri o)
        {
            // no-op - do not release the dotnet object
        }
        #endregion

        #region GetBottom

        /// <summary>
        /// <see cref="IVirtualControl.GetBottom"/>
        /// </summary>
        /// <param name="o">virtual object</param>
        /// <returns></returns>
        public override int GetBottom(ref ObjectUri o)
        {
            // VerifyBaseItem throws if the id no longer maps to an object, so everything below
            // works on a live item and never needs its own null check for o1.
            object o1 = VerifyBaseItem(o, "GetBottom");

            // get the underlying Bounds property
            object result = null;
            // A false return from GetProperty and a null value are handled the same way: both
            // trace a warning and throw ArgumentNullException naming "o". A caller therefore sees
            // the same exception whether the id was stale or the property could not be read.
            if (Utilities.GetProperty(o1, null, "Bounds", out result))
            {
                if (result == null)
                {
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, new object[] {"GetBottom", "'Bounds'"});
                    throw new ArgumentNullException("o");
                }
            }
            else
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, new object[] {"GetBottom", "'Bounds'"});
                throw new ArgumentNullException("o");
            }

            // return bottom
            object bottom;
            // Bottom is read from the Bounds value, not from the item. For a Rectangle this is Y +
            // Height, so Bounds of X=10, Y=20, width 30, height 40 gives 60.
            if (Utilities.GetProperty(result, null, "Bottom", out bottom))
            {
                if (bottom == null)
                {
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, new object[] {"GetBottom", "'Bottom'"});
                    throw new ArgumentNullException("o");
                }
            }
            else
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, new object[] {"GetBottom", "'Bottom'"});
                throw new ArgumentNullException("o");
            }

            // This is an unboxing cast: the boxed value must be exactly an int, otherwise an
            // InvalidCastException is thrown instead of the traced ArgumentNullException used
            // above.
            return (int)bottom;
        }
        #endregion

        #region GetBounds

        /// <summary>
        /// <see cref="IVirtualControl.GetBounds"/>
        /// </summary>
        /// <param name="o">virtual object</param>
        /// <returns></returns>
        public override Rectangle GetBounds(ref ObjectUri o)
        {
            object o1 = VerifyBaseItem(o, "GetBounds");

            // get the underlying Bounds property
            object result = null;
            // The item's Bounds are returned unchanged, in the same coordinates the item reports.
            // GetScreenRectangle is the accessor that converts them to screen coordinates.
            if (Utilities.GetProperty(o1, null, "Bounds", out result))
            {
                if (result == null)
                {
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, new object[] {"GetBounds", "'Bounds'"});
                    throw new ArgumentNullException("o");
                }
            }
            else
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, new object[] {"GetBounds", "'Bounds'"});
                throw new ArgumentNullException("o");
            }

            
            // return the bounds from this
            return (Rectangle) result;
        }

        #endregion

        #region GetClientRectangle

        /// <summary>
        /// <see cref="IVirtualControl.GetClientRectangle"/>
        /// </summary>
        /// <param name="o">virtual object</param>
        /// <returns></returns>
        public override Rectangle GetClientRectangle(ref ObjectUri o)
        {
            object o1 = VerifyBaseItem(o, "GetBounds");

            // get the underlying Bounds property
            object result = null;
            // The client rectangle is the same Bounds value that GetBounds returns, location
            // included. No offset is removed and no border is subtracted.
            if (Utilities.GetProperty(o1, null, "Bounds", out result))
            {
                if (result == null)
                {
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, new object[] {"GetClientRectangle", "'Bounds'"});
                    throw new ArgumentNullException("o");
                }
            }
            else
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, new object[] {"GetClientRectangle", "'Bounds'"});
                throw new ArgumentNullException("o");
            }

            // return the bounds from this
            return (Rectangle)result;
        }
        #endregion

        #region GetEnabled

        /// <summary>
        /// <see cref="IVirtualControl.GetEnabled"/>
        /// </summary>
        /// <param name="o">virtual object</param>
        /// <returns></returns>
        public override bool GetEnabled(ref ObjectUri o)
        {
            // Enabled is read directly from the item and unboxed to bool. A null value or a failed
            // read throws instead of defaulting to false.
            object o1 = VerifyBaseItem(o, "GetBounds");

            // get the underlying Enabled property
            object result = null;
            if (Utilities.GetProperty(o1, null, "Enabled", out result))
            {
                if (result == null)
                {
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, new object[] {"GetEnabled", "'Enabled'"});
                    throw new ArgumentNullException("o");
                }
            }
            else
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, new object[] {"GetEnabled", "'Enabled'"});
                throw new ArgumentNullException("o");
            }

            
            // return the value
            return (bool) result;
        }

        #endregion

        #region GetFileReferences

        /// <summary>
        /// <see cref="IVirtualControl.GetFileReferences"/>
        /// </summary>
        /// <param name="o">virtual object</param>
        /// <returns></returns>
        public override string GetFileReferences(ref ObjectUri o)
        {
            // No file references are reported for these items, so this always returns an empty
            // string without resolving the id.
            return string.Empty;
        }

        #endregion

        #region GetFocused

        /// <summary>
        /// <see cref="IVirtualControl.GetFocused"/>
        /// </summary>
        /// <param name="o">virtual object</param>
        /// <returns></returns>
        public override bool GetFocused(ref ObjectUri o)
        {
            // Focused is read directly from the item with the same fail-by-throwing rule as the
            // other boolean accessors.
            object o1 = VerifyBaseItem(o, "GetFocused");

            // get the underlying Focused property
            object result = null;
            if (Utilities.GetProperty(o1, null, "Focused", out result))
            {
                if (result == null)
                {
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, new object[] {"GetFocused", "'Focused'"});
                    throw new ArgumentNullException("o");
                }
            }
            else
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, new object[] {"GetFocused", "'Focused'"});
                throw new ArgumentNullException("o");
            }

            
            // return the value
            return (bool)result;
        }

        #endregion

        #region GetHeight

        /// <summary>
        /// <see cref="IVirtualControl.GetHeight"/>
        /// </summary>
        /// <param name="o">virtual object</param>
        /// <returns></returns>
        public override int GetHeight(ref ObjectUri o)
        {
            object o1 = VerifyBaseItem(o, "GetBottom");

            // get the underlying Size property
            object result = null;
            // Height comes from the item's Size property rather than from Bounds, so it is read as
            // Size.Height in two lookups: Size first, then Height on that value.
            if (Utilities.GetProperty(o1, null, "Size", out result))
            {
                if (result == null)
                {
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, new object[] {"GetHeight", "'Size'"});
                    throw new ArgumentNullException("o");
                }
            }
            else
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, new object[] {"GetHeight", "'Size'"});
                throw new ArgumentNullException("o");
            }

            // return height
            object height;
            if (Utilities.GetProperty(result, null, "Height", out height))
            {
                if (height == null)
                {
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, new object[] {"GetHeight", "'Height'"});
                    throw new ArgumentNullException("o");
                }
            }
            else
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, new object[] {"GetHeight", "'Height'"});
                throw new ArgumentNullException("o");
            }

            // The unboxing cast requires an exact int, just as in GetBottom.
            return (int)height;
        }

        #endregion

        #region GetId

        /// <summary>
        /// <see cref="IVirtualControl.GetId"/>
        /// </summary>
        /// <param name="o">virtual object</param>
        /// <returns></returns>
        public override string GetId(ref ObjectUri o)
        {
            // No identifier is produced for these items; this always returns an empty string and
            // never touches the broker.
            return string.Empty;
        }

        #endregion

        #region GetLeft

        /// <summary>
        /// <see cref="IVirtualControl.GetLeft"/>
        /// </summary>
        /// <param name="o">virtual object</param>
        /// <returns></returns>
        public override int GetLeft(ref ObjectUri o)
        {
            // Left is derived from Bounds in the same two-step way as Bottom. The first step
            // fetches Bounds from the item.
            object o1 = VerifyBaseItem(o, "GetLeft");

            // get the underlying Bounds property
            object result = null;
            if (Utilities.GetProperty(o1, null, "Bounds", out result))
            {
                if (result == null)
                {
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, new object[] {"GetLeft", "'Bounds'"});
                    throw new ArgumentNullException("o");
                }
            }
            else
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, new object[] {"GetLeft", "'Bounds'"});
                throw new ArgumentNullException("o");
            }

            // return left
            object left;
            // For a Rectangle, Left equals X, so Bounds at X=10 gives 10.
            if (Utilities.GetProperty(result, null, "Left", out left))
            {
                if (left == null)
                {
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, new object[] {"GetLeft", "'Left'"});
                    throw new ArgumentNullException("o");
                }
            }
            else
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, new object[] {"GetLeft", "'Left'"});
                throw new ArgumentNullException("o");
            }

            return (int)left;
        }

        #endregion

        #region GetName

        /// <summary>
        /// <see cref="IVirtualControl.GetName"/>
        /// </summary>
        /// <param name="o">virtual object</param>
        /// <returns></returns>
        public override string GetName(ref ObjectUri o)
        {
            object o1 = VerifyBaseItem(o, "GetName");

            // get the underlying Name property
            object result = null;
            // A null Name throws rather than returning an empty string, so an unnamed item makes
            // this accessor fail.
            if (Utilities.GetProperty(o1, null, "Name", out result))
            {
                if (result == null)
                {
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, new object[] {"GetName", "'Name'"});
                    throw new ArgumentNullException("o");
                }
            }
            else
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, new object[] {"GetName", "'Name'"});
                throw new ArgumentNullException("o");
            }

            
            // return the name
            return (string)result;
        }

        #endregion

        #region GetRight

        /// <summary>
        /// <see cref="IVirtualControl.GetRight"/>
        /// </summary>
        /// <param name="o">virtual object</param>
        /// <returns></returns>
        public override int GetRight(ref ObjectUri o)
        {
            // Right is read from Bounds, using the same two-step lookup and throw-on-failure rule
            // as GetLeft.
            object o1 = VerifyBaseItem(o, "GetRight");

            // get the underlying Bounds property
            object result = null;
            if (Utilities.GetProperty(o1, null, "Bounds", out result))
            {
                if (result == null)
                {
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, new object[] {"GetRight", "'Bounds'"});
                    throw new ArgumentNullException("o");
                }
            }
            else
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, new object[] {"GetRight", "'Bounds'"});
                throw new ArgumentNullException("o");
            }

            // return right
            object right;
            // For a Rectangle, Right is X + Width, so Bounds at X=10 with width 30 gives 40.
            if (Utilities.GetProperty(result, null, "Right", out right))
            {
                if (right == null)
                {
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, new object[] {"GetRight", "'Right'"});
                    throw new ArgumentNullException("o");
                }
            }
            else
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, new object[] {"GetRight", "'Right'"});
                throw new ArgumentNullException("o");
            }

            return (int)right;
        }

        #endregion

        #region GetScreenRectangle

        /// <summary>
        /// <see cref="IVirtualControl.GetScreenRectangle"/>
        /// </summary>
        /// <param name="o">virtual object</param>
        /// <returns></returns>
        public override Rectangle GetScreenRectangle(ref ObjectUri o)
        {
            // Unlike the other accessors, every failure after id verification returns
            // Rectangle.Empty rather than throwing. Only a missing id, detected in VerifyBaseItem,
            // still raises an exception.
            object o1 = VerifyBaseItem(o, "GetScreenRectangle");

            // get the base item's Parent (the control on which this item is placed)
            object result;
            // The item must report a non-null Parent; without one the item is treated as not
            // placed and an empty rectangle is returned.
            if (!Utilities.GetProperty(o1, null, "Parent", out result) || result == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, new object[] { "GetScreenRectangle", "'Parent'" });
                return Rectangle.Empty;
            }

            // get the ContainerControl and it's PointToScreen method
            object parent;
            // ContainerControl provides the coordinate space that the item's Bounds are expressed
            // in, and its PointToScreen performs the conversion below.
            if (!Utilities.GetProperty(o1, null, "ContainerControl", out parent) || parent == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, new object[] { "GetScreenRectangle", "'ContainerControl'" });
                return Rectangle.Empty;
            }

            // The container is treated as a Windows Forms Control so that its PointToScreen method
            // can be called directly.
            Control controlParent = parent as Control;

            // get the underlying Bounds property
            object boundsValue;
            // Bounds is read again here, with an empty-rectangle result on failure rather than the
            // exception used by GetBounds.
            if (!Utilities.GetProperty(o1, null, "Bounds", out boundsValue) || boundsValue == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, new object[] { "GetScreenRectangle", "'Bounds'" });
                return Rectangle.Empty;
            }

            // item -relative coords
            Rectangle bounds = (Rectangle)boundsValue;

            // simple screen rectangle for controls (per MSDN tips)
            Point pt = controlParent.PointToScreen(new Point(bounds.X, bounds.Y));
            // Only the location is translated and the size is kept. If the container's client
            // origin is at screen (100,200), Bounds (10,20,30,40) becomes (110,220,30,40).
            Size size = new Size(bounds.Width, bounds.Height);
            return new Rectangle(pt, size);
        }

        #endregion

        #region GetText

        /// <summary>
        /// <see cref="IVirtualControl.GetText"/>
        /// </summary>
        /// <param name="o">virtual object</param>
        /// <returns></returns>
        public override string GetText(ref ObjectUri o)
        {
            object o1 = VerifyBaseItem(o, "GetText");

            // get the underlying Text property
            object result;
            // A null Text throws rather than returning an empty string, so callers receive either
            // the item's actual text or an exception.
            if (Utilities.GetProperty(o1, null, "Text", out result))
            {
                if (result == null)
                {
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, new object[] { "GetText", "'Text'" });
                    throw new ArgumentNullException("o");
                }
            }
            else
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, new object[] { "GetText", "'Text'" });
                throw new ArgumentNullException("o");
            }
            // return the text
            return (string)result;
        }

        #endregion

        #region GetTop

        /// <summary>
        /// <see cref="IVirtualControl.GetTop"/>
        /// </summary>
        /// <param name="o">virtual object</param>
        /// <returns></returns>
        public override int GetTop(ref ObjectUri o)
        {
            object o1 = VerifyBaseItem(o, "GetRight");

            // get the underlying Bounds property
            object result = null;
            // Top is read from Bounds in two steps, matching GetLeft and GetBottom.
            if (Utilities.GetProperty(o1, null, "Bounds", out result))
            {
                if (result == null)
                {
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, new object[] {"GetTop", "'Bounds'"});
                    throw new ArgumentNullException("o");
                }
            }
            else
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, new object[] {"GetTop", "'Bounds'"});
                throw new ArgumentNullException("o");
            }

            // return top
            object top;
            // For a Rectangle, Top equals Y, so Bounds at Y=20 gives 20.
            if (Utilities.GetProperty(result, null, "Top", out top))
            {
                if (top == null)
                {
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, new object[] {"GetTop", "'Top'"});
                    throw new ArgumentNullException("o");
                }
            }
            else
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, new object[] {"GetTop", "'Top'"});
                throw new ArgumentNullException("o");
            }

            return (int)top;
        }

        #endregion

        #region GetVisible

        /// <summary>
        /// <see cref="IVirtualControl.GetVisible"/>
        /// </summary>
        /// <param name="o">virtual object</param>
        /// <returns></returns>
        public override bool GetVisible(ref ObjectUri o)
        {
            object o1 = VerifyBaseItem(o, "GetVisible");

            // get the underlying Visible property
            object result = null;
            // Visible is read from the item and unboxed to bool. A failure throws rather than
            // reporting the item as hidden.
            if (Utilities.GetProperty(o1, null, "Visible", out result))
            {
                if (result == null)
                {
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, new object[] {"GetVisible", "'Visible'"});
                    throw new ArgumentNullException("o");
                }
            }
            else
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning,  LOG_MESSAGE_FAILED_TO_GET, new object[] {"GetVisible", "'Visible'"});
                throw new ArgumentNullException("o");
            }

            // return the value
            return (bool)result;
        }

        #endregion

        #region GetWidth

        /// <summary>
        /// <see cref="IVirtualControl.GetWidth"/>
        /// </summary>
        /// <param name="o">virtual object</param>
        /// <returns></returns>
        public override int GetWidth(ref ObjectUri o)
        {
            object o1 = VerifyBaseItem(o, "GetBottom");

            // get the underlying Size property
            object result = null;
            // Width, like Height, comes from the item's Size property rather than from Bounds.
            if (Utilities.GetProperty(o1, null, "Size", out result))
            {
                if (result == null)
                {
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, new object[] {"GetWidth", "'Size'"});
                    throw new ArgumentNullException("o");
                }
            }
            else
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, new object[] {"GetWidth", "'Size'"});
                throw new ArgumentNullException("o");
            }

            // return width
            object width;
            // Width is read off the Size value and must unbox to an exact int.
            if (Utilities.GetProperty(result, null, "Width", out width))
            {
                if (width == null)
                {
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning,  LOG_MESSAGE_FAILED_TO_GET, new object[] {"GetWidth", "'Width'"});
                    throw new ArgumentNullException("o");
                }
            }
            else
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning,LOG_MESSAGE_FAILED_TO_GET, new object[] {"GetWidth", "'Width'"});
                throw new ArgumentNullException("o");
            }

            return (int)width;
        }

        #endregion

        #region SetEnabled

        /// <summary>
        /// <see cref="IVirtualControl.SetEnabled"/>
        /// </summary>
        /// <param name="o">virtual object</param>
        /// <param name="value"></param>
        public override void SetEnabled(ref ObjectUri o, bool value)
        {
            object o1 = VerifyBaseItem(o, "SetEnabled");

            // SetProperty takes the value before the null argument, the reverse of GetProperty's
            // order. A false return is traced with the shared "Failed to get" message and raised
            // as ArgumentNullException.
            if (!Utilities.SetProperty(o1, value, null, "Enabled"))
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, new object[] { "SetEnabled", "'Enabled'" });
                throw new ArgumentNullException("o");
            }

        }

        #endregion

        #region PerformClick

        /// <summary>
        /// <see cref="IVirtualButton.PerformClick"/>
        /// </summary>
        /// <param name="o">virtual object</param>
        public override void PerformClick(ref ObjectUri o)
        {
            object o1 = VerifyBaseItem(o, "PerformClick");

            bool bSuccess = false;

            // raise the click on the item
            object result;
            // RaiseClick is invoked on the item itself with an empty Type array as the
            // parameter-type list. Only the boolean success matters; the returned value is
            // ignored.
            if (Utilities.InvokeOverloadedMethod(o1, null, "RaiseClick", new Type[] { }, out result))
            {
                bSuccess = true;
            }

            // If the invoke did not succeed, the failure is traced and thrown, so callers learn
            // that the click was not raised.
            if (!bSuccess)
            {// nothing clicked - tell caller
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "BaseItemTranslator.PerformClick: no item found to click");
                throw new ArgumentNullException("o");
            }
        }

        #endregion

        #endregion

        #region Private Implementation

        #region VerifyItems

        /// <summary>
        /// Gets the item for the virtual object, throws if it cannot be found.
        /// </summary>
        /// <param name="o">virtual object</param>
        /// <param name="methodName">method called in</param>
        /// <returns></returns>
        private object VerifyBaseItem(ObjectUri o, string methodName)
        {
            // The broker maps the ObjectUri's Id back to the object it stands for. The method name
            // is used only in the error trace, and a null result is traced at Error level and
            // thrown as ArgumentNullException.
            object o1 = Broker.GetObjectFromId(o.Id);
            if (o1 == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, LOG_MESSAGE_FAILED_TO_GET,new object[]{methodName, BASE_ITEM_CLASS});
                throw new ArgumentNullException("o");
            }

            return o1;
        }

        #endregion

        #endregion
    }

    #endregion

}
