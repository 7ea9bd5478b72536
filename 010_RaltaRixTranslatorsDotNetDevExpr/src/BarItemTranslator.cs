/*
 * Exposes a toolbar item, found by the id in an ObjectUri, through the generic translator
 * interface. It reads and writes the item's properties by reflection instead of through typed
 * references. Every operation starts in VerifyBarItem, which resolves the id through the broker.
 * Most operations then take the first entry of the item's Links list and read geometry and state
 * from that link rather than from the item. Screen coordinates and the member listing go one step
 * further, from the link to its Bar and then to that bar's non-public BarControl, which is a
 * Windows Forms control. A broken step is traced as a warning and turned into a fixed fallback
 * (-1, Rectangle.Empty, false or an empty string), except an unresolvable id, which throws;
 * nothing is kept between calls, so the methods can run in any order.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Reflection;
using Newtonsoft.Json;
using RaltaRix.CrossPlatform.Prototypes;
using RaltaRix.Translators.DotNet.Virtual;
using RaltaRix.Translators.DotNet.WindowsForms;
using RaltaRix.Virtual.Interfaces;
using Torrovio.Interop;
using Torrovio.Remoting;
using Translators.DotNet.Common;

namespace RaltaRix.Translators.DotNet.DevExpress {
    using TraceLevel = Torrovio.Interop.TraceLevel;
    /// <summary>
    /// Holds no per-item state: each call resolves the item again through Broker, so a change to
    /// the live item shows up on the next call.
    /// </summary>
    public class BarItemTranslator : BaseControlTranslator {
        private const string TRANSLATOR = "BarItemTranslator";

        /// <summary>
        /// Full type name used only in the error trace written when the id resolves to nothing; the
        /// resolved object's type is never checked against it.
        /// </summary>
        private const string BAR_ITEM_CLASS = "DevExpress.XtraBars.BarItem";

        /// <summary>
        /// Format shared by the warning traces: {0} takes the calling method's name and {1} the
        /// object or property that could not be read, for example "BarItemTranslator.GetLeft:
        /// Failed to get 'Bounds'".
        /// </summary>
        private const string LOG_MESSAGE_FAILED_TO_GET = "BarItemTranslator.{0}: Failed to get {1}";

        /// <summary>
        /// Both services are passed unchanged to the base class; this class adds nothing to
        /// construction.
        /// </summary>
        public BarItemTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService) : base(
            virtualBroker, invokeManagementService) {}

        /// <summary>
        /// No per-object setup or teardown is needed, because every call looks the item up again
        /// and keeps nothing.
        /// </summary>
        public override void Attach(ref ObjectUri o) {}

        public override void Detach(ref ObjectUri o) {}

        /// <summary>
        /// Lists the members of the type of the bar control that hosts the item, not of the item
        /// itself, serialized to JSON from a TypePrototypeSlim. It walks item, first link, Bar,
        /// BarControl in that order, and any break in the chain yields an empty string.
        /// </summary>
        public override string GetMembersJson(ref ObjectUri o, bool properties, bool methods, bool events) {
            ScoutInterop.Trace(TraceSource.Framework,
                                        TraceLevel.Info,
                                        $"{nameof(BaseDotNetTranslator)}.{nameof(GetMembersJson)}() ENTER - ObjectUri: {o}");
            object barItemObj = VerifyBarItem(o, nameof(GetMembersJson));
            if (barItemObj == null) {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, nameof(GetMembersJson), "'BarItemObj'");
                return string.Empty;
            }

            object itemLinkObj = null;
            if (!GetItemLinkObject(barItemObj, out itemLinkObj)) {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, nameof(GetMembersJson), "'BarItem'");
                return string.Empty;
            }

            object barObj = null;
            if (!GetBarObject(itemLinkObj, out barObj)) {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, nameof(GetScreenRectangle), "'Bar'");
                return string.Empty;
            }

            // The BarControl value has to be a Windows Forms Control; anything else ends the call
            // here with an empty string and no trace.
            var bar = barObj as System.Windows.Forms.Control;
            if (bar == null) {
                return string.Empty;
            }

            // The prototype is built from the runtime type, so a subclass of the bar control
            // reports the subclass's members.
            var barPrototype = new TypePrototypeSlim(bar.GetType());
            return JsonConvert.SerializeObject(barPrototype);
        }

        /// <summary>
        /// Visibility is the first link's Visible property, so it reflects the item as placed on
        /// its bar rather than a flag on the item itself.
        /// </summary>
        public override bool GetVisible(ref ObjectUri o) {
            object barItemObj = VerifyBarItem(o, nameof(GetVisible));
            if (barItemObj == null) {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, nameof(GetVisible), "'BarItemObj'");
                return false;
            }

            object itemLinkObj = null;
            if (!GetItemLinkObject(barItemObj, out itemLinkObj)) {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, nameof(GetVisible), "'BarItem'");
                return false;
            }

            object visible = null;
            // The binding flags include Static, so a public static property of this name would
            // also be found; non-public ones are not searched.
            if (!Utilities.GetProperty(itemLinkObj,
                                                   null,
                                                   "Visible",
                                                   out visible,
                                                   BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static) ||
                visible == null) {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, nameof(GetVisible), "'Visible'");
                return false;
            }

            // Unboxing: the reflected value has to be a bool, otherwise an InvalidCastException
            // escapes instead of the false fallback.
            return (bool)visible;
        }

        /// <summary>
        /// Bottom edge of the first link's Bounds, in the bar control's client coordinates (the
        /// ones GetScreenRectangle converts). Any failed lookup along the way gives -1.
        /// </summary>
        public override int GetBottom(ref ObjectUri o) {
            object barItemObj = VerifyBarItem(o, nameof(GetBottom));
            if (barItemObj == null) {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, nameof(GetBottom), "'BarItemObj'");
                return -1;
            }

            object itemLinkObj = null;
            if (!GetItemLinkObject(barItemObj, out itemLinkObj)) {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, nameof(GetBottom), "'BarItem'");
                return -1;
            }

            object bounds = null;
            if (!Utilities.GetProperty(itemLinkObj,
                                                   null,
                                                   "Bounds",
                                                   out bounds,
                                                   BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static) ||
                bounds == null) {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, nameof(GetBottom), "'Bounds'");
                return -1;
            }

            // Bottom is read by reflection on the boxed bounds; for bounds at Y 4 with height 22
            // it is 26.
            object bottom = null;
            if (!Utilities.GetProperty(bounds,
                                                   null,
                                                   "Bottom",
                                                   out bottom,
                                                   BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static) ||
                bottom == null) {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, nameof(GetBottom), "'Bottom'");
                return -1;
            }

            return (int)bottom;
        }

        /// <summary>
        /// Returns the first link's Bounds as they are, in the bar control's client coordinates,
        /// with no conversion to screen coordinates.
        /// </summary>
        public override Rectangle GetBounds(ref ObjectUri o) {
            object barItemObj = VerifyBarItem(o, nameof(GetBounds));
            if (barItemObj == null) {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, nameof(GetBounds), "'BarItemObj'");
                return Rectangle.Empty;
            }

            object itemLinkObj = null;
            if (!GetItemLinkObject(barItemObj, out itemLinkObj)) {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, nameof(GetBounds), "'BarItem'");
                return Rectangle.Empty;
            }

            object bounds = null;
            if (!Utilities.GetProperty(itemLinkObj,
                                                   null,
                                                   "Bounds",
                                                   out bounds,
                                                   BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static) ||
                bounds == null) {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, nameof(GetBounds), "'Bounds'");
                return Rectangle.Empty;
            }

            // The bounds value has to be a boxed Rectangle; any other type makes this unboxing
            // throw.
            return (Rectangle)bounds;
        }

        /// <summary>
        /// Same steps and result as GetBounds: the link's bounds serve as the client rectangle with
        /// no offset taken off.
        /// </summary>
        public override Rectangle GetClientRectangle(ref ObjectUri o) {
            object barItemObj = VerifyBarItem(o, nameof(GetClientRectangle));
            if (barItemObj == null) {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, nameof(GetClientRectangle), "'BarItemObj'");
                return Rectangle.Empty;
            }

            object itemLinkObj = null;
            if (!GetItemLinkObject(barItemObj, out itemLinkObj)) {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, nameof(GetClientRectangle), "'BarItem'");
                return Rectangle.Empty;
            }

            object bounds = null;
            if (!Utilities.GetProperty(itemLinkObj,
                                                   null,
                                                   "Bounds",
                                                   out bounds,
                                                   BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static) ||
                bounds == null) {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, nameof(GetClientRectangle), "'Bounds'");
                return Rectangle.Empty;
            }

            return (Rectangle)bounds;
        }

        /// <summary>
        /// Reads Enabled from the first link, the same place SetEnabled writes, so a set followed
        /// by a get goes through one object.
        /// </summary>
        public override bool GetEnabled(ref ObjectUri o) {
            object barItemObj = VerifyBarItem(o, nameof(GetEnabled));
            if (barItemObj == null) {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, nameof(GetEnabled), "'BarItemObj'");
                return false;
            }

            object itemLinkObj = null;
            if (!GetItemLinkObject(barItemObj, out itemLinkObj)) {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, nameof(GetEnabled), "'BarItem'");
                return false;
            }

            object enabled = null;
            if (!Utilities.GetProperty(itemLinkObj,
                                                   null,
                                                   "Enabled",
                                                   out enabled,
                                                   BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static) ||
                enabled == null) {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, nameof(GetEnabled), "'Enabled'");
                return false;
            }

            return (bool)enabled;
        }

        /// <summary>
        /// Toolbar items report no file references; the result is always empty.
        /// </summary>
        public override string GetFileReferences(ref ObjectUri o) {
            return string.Empty;
        }

        /// <summary>
        /// Unlike the getters built on bounds, height comes from the Size property of the item
        /// itself, so no link is needed for it.
        /// </summary>
        public override int GetHeight(ref ObjectUri o) {
            object barItemObj = VerifyBarItem(o, nameof(GetHeight));
            if (barItemObj == null) {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, nameof(GetHeight), "'BarItem'");
                return -1;
            }

            object size = null;
            if (!Utilities.GetProperty(barItemObj,
                                                   null,
                                                   "Size",
                                                   out size,
                                                   BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static) ||
                size == null) {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, nameof(GetHeight), "'Size'");
                return -1;
            }

            object height = null;
            // Height is read by reflection from the size value and then unboxed to int, so it has
            // to be a boxed int.
            if (!Utilities.GetProperty(size,
                                                   null,
                                                   "Height",
                                                   out height,
                                                   BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static) ||
                height == null) {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, nameof(GetHeight), "'Height'");
                return -1;
            }

            return (int)height;
        }

        /// <summary>
        /// This translator gives items no id; the result is always the empty string.
        /// </summary>
        public override string GetId(ref ObjectUri o) {
            return string.Empty;
        }

        /// <summary>
        /// Left edge (X) of the first link's bounds in the bar control's client coordinates; -1 if
        /// the item, link, bounds or value cannot be read.
        /// </summary>
        public override int GetLeft(ref ObjectUri o) {
            object barItemObj = VerifyBarItem(o, nameof(GetLeft));
            if (barItemObj == null) {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, nameof(GetLeft), "'BarItemObj'");
                return -1;
            }

            object itemLinkObj = null;
            if (!GetItemLinkObject(barItemObj, out itemLinkObj)) {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, nameof(GetLeft), "'BarItem'");
                return -1;
            }

            object bounds = null;
            if (!Utilities.GetProperty(itemLinkObj,
                                                   null,
                                                   "Bounds",
                                                   out bounds,
                                                   BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static) ||
                bounds == null) {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, nameof(GetLeft), "'Bounds'");
                return -1;
            }

            object left = null;
            if (!Utilities.GetProperty(bounds,
                                                   null,
                                                   "Left",
                                                   out left,
                                                   BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static) ||
                left == null) {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, nameof(GetLeft), "'Left'");
                return -1;
            }

            return (int)left;
        }

        /// <summary>
        /// The name is the item's Caption, the same property GetText reads, so both methods return
        /// the same string; neither needs a link.
        /// </summary>
        public override string GetName(ref ObjectUri o) {
            object barItemObj = VerifyBarItem(o, nameof(GetName));
            if (barItemObj == null) {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, nameof(GetName), "'BarItem'");
                return string.Empty;
            }

            object name = null;
            if (!Utilities.GetProperty(barItemObj,
                                                   null,
                                                   "Caption",
                                                   out name,
                                                   BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static) ||
                name == null) {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, nameof(GetName), "'Name'");
                return string.Empty;
            }

            return (string)name;
        }

        /// <summary>
        /// Right edge of the first link's bounds, which is X plus Width: bounds at X 10 with width
        /// 60 give 70; -1 on any failed lookup.
        /// </summary>
        public override int GetRight(ref ObjectUri o) {
            object barItemObj = VerifyBarItem(o, nameof(GetRight));
            if (barItemObj == null) {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, nameof(GetRight), "'BarItemObj'");
                return -1;
            }

            object itemLinkObj = null;
            if (!GetItemLinkObject(barItemObj, out itemLinkObj)) {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, nameof(GetRight), "'BarItem'");
                return -1;
            }

            object bounds = null;
            if (!Utilities.GetProperty(itemLinkObj,
                                                   null,
                                                   "Bounds",
                                                   out bounds,
                                                   BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static) ||
                bounds == null) {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, nameof(GetRight), "'Bounds'");
                return -1;
            }

            object right = null;
            if (!Utilities.GetProperty(bounds,
                                                   null,
                                                   "Right",
                                                   out right,
                                                   BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static) ||
                right == null) {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, nameof(GetRight), "'Right'");
                return -1;
            }

            return (int)right;
        }

        /// <summary>
        /// Converts the first link's bounds to screen coordinates through the bar control that
        /// hosts the link. The bar is found before the bounds are read, so a missing bar stops the
        /// call before any geometry is touched.
        /// </summary>
        public override Rectangle GetScreenRectangle(ref ObjectUri o) {
            object barItemObj = VerifyBarItem(o, nameof(GetScreenRectangle));
            if (barItemObj == null) {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, nameof(GetScreenRectangle), "'BarItemObj'");
                return Rectangle.Empty;
            }

            object itemLinkObj = null;
            if (!GetItemLinkObject(barItemObj, out itemLinkObj)) {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, nameof(GetScreenRectangle), "'BarItem'");
                return Rectangle.Empty;
            }

            object barObj = null;
            if (!GetBarObject(itemLinkObj, out barObj)) {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, nameof(GetScreenRectangle), "'Bar'");
                return Rectangle.Empty;
            }

            var bar = barObj as System.Windows.Forms.Control;

            object bounds = null;
            if (!Utilities.GetProperty(itemLinkObj,
                                                   null,
                                                   "Bounds",
                                                   out bounds,
                                                   BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static) ||
                bounds == null) {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, nameof(GetScreenRectangle), "'Bounds'");
                return Rectangle.Empty;
            }

            // Only the top-left corner is mapped to the screen; width and height carry over as
            // they are. For example, bounds (10, 4, 60, 22) on a bar whose client origin lies at
            // screen point (300, 200) give (310, 204, 60, 22).
            Rectangle rectangle = (Rectangle)bounds;
            Point point = bar.PointToScreen(new Point(rectangle.X, rectangle.Y));
            Size size = new Size(rectangle.Width, rectangle.Height);
            return new Rectangle(point, size);
        }

        /// <summary>
        /// Reads the same Caption as GetName; the two differ only in their trace wording.
        /// </summary>
        public override string GetText(ref ObjectUri o) {
            object barItemObj = VerifyBarItem(o, nameof(GetText));
            if (barItemObj == null) {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, nameof(GetText), "'BarItem'");
                return string.Empty;
            }

            object text = null;
            if (!Utilities.GetProperty(barItemObj,
                                                   null,
                                                   "Caption",
                                                   out text,
                                                   BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static) ||
                text == null) {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, nameof(GetText), "'Text'");
                return string.Empty;
            }

            return (string)text;
        }

        /// <summary>
        /// Top edge (Y) of the first link's bounds in the bar control's client coordinates; -1 on
        /// any failed lookup.
        /// </summary>
        public override int GetTop(ref ObjectUri o) {
            object barItemObj = VerifyBarItem(o, nameof(GetTop));
            if (barItemObj == null) {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, nameof(GetTop), "'BarItemObj'");
                return -1;
            }

            object itemLinkObj = null;
            if (!GetItemLinkObject(barItemObj, out itemLinkObj)) {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, nameof(GetTop), "'BarItem'");
                return -1;
            }

            object bounds = null;
            if (!Utilities.GetProperty(itemLinkObj,
                                                   null,
                                                   "Bounds",
                                                   out bounds,
                                                   BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static) ||
                bounds == null) {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, nameof(GetTop), "'Bounds'");
                return -1;
            }

            object top = null;
            if (!Utilities.GetProperty(bounds,
                                                   null,
                                                   "Top",
                                                   out top,
                                                   BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static) ||
                top == null) {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, nameof(GetTop), "'Top'");
                return -1;
            }

            return (int)top;
        }

        /// <summary>
        /// Like GetHeight, width comes from the item's own Size, not from a link, so it works for
        /// an item with an empty Links list.
        /// </summary>
        public override int GetWidth(ref ObjectUri o) {
            object barItemObj = VerifyBarItem(o, nameof(GetWidth));
            if (barItemObj == null) {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, nameof(GetWidth), "'BarItemObj'");
                return -1;
            }

            object size = null;
            if (!Utilities.GetProperty(barItemObj,
                                                   null,
                                                   "Size",
                                                   out size,
                                                   BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static) ||
                size == null) {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, nameof(GetWidth), "'Size'");
                return -1;
            }

            object width = null;
            if (!Utilities.GetProperty(size,
                                                   null,
                                                   "Width",
                                                   out width,
                                                   BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static) ||
                width == null) {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, nameof(GetWidth), "'Width'");
                return -1;
            }

            return (int)width;
        }

        /// <summary>
        /// Writes Enabled on the first link rather than on the item, matching where GetEnabled
        /// reads. A failure at any step only traces and returns, so the caller gets no signal of
        /// it.
        /// </summary>
        public override void SetEnabled(ref ObjectUri o, Boolean value) {
            object barItemObj = VerifyBarItem(o, nameof(SetEnabled));
            if (barItemObj == null) {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, nameof(SetEnabled), "'BarItemObj'");
                return;
            }

            object itemLinkObj = null;
            if (!GetItemLinkObject(barItemObj, out itemLinkObj)) {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, nameof(SetEnabled), "'BarItem'");
                return;
            }

            if (!Utilities.SetProperty(itemLinkObj,
                value,
                null,
                "Enabled")) {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, nameof(SetEnabled), "'Enabled'");
                return;
            }
        }

        /// <summary>
        /// Focus is not tracked for toolbar items; the result is always false.
        /// </summary>
        public override bool GetFocused(ref ObjectUri o) {
            return false;
        }

        /// <summary>
        /// Clicks the item. A BarSubItem first has its non-public OnClick invoked with its first
        /// link. Every item, sub-items included, then has its parameterless PerformClick invoked.
        /// The call counts as done if either invocation succeeds.
        /// </summary>
        public override void PerformClick(ref ObjectUri o) {
            object barItemObj = VerifyBarItem(o, nameof(PerformClick));
            if (barItemObj == null) {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, nameof(PerformClick), "'BarItem'");
                return;
            }

            bool result = false;

            // Exact comparison of the full type name, so a type derived from BarSubItem skips the
            // OnClick step and goes straight to PerformClick.
            if (barItemObj.GetType().FullName.Equals("DevExpress.XtraBars.BarSubItem")) {
                object itemLink = null;
                // The extra null test also catches a Links list whose first entry is null, which
                // GetItemLinkObject would otherwise pass through as success.
                if (!GetItemLinkObject(barItemObj, out itemLink) || itemLink == null) {
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, nameof(PerformClick), "'BarSubItemLink'");
                    return;
                }

                // OnClick is non-public, hence the NonPublic instance binding; it receives the
                // link as its one argument, and its return value is discarded.
                if (Utilities.InvokeMethod(barItemObj,
                                                       new object[1] {
                                                           itemLink
                                                       },
                                                       "OnClick",
                                                       out object unused,
                                                       BindingFlags.Instance | BindingFlags.NonPublic)) {
                    result = true;
                }
            }

            // The empty Type array picks the parameterless overload of PerformClick. This runs
            // even when OnClick already succeeded for a sub-item.
            if (Utilities.InvokeOverloadedMethod(barItemObj,
                                                 null,
                                                 "PerformClick",
                                                 new Type[] { },
                                                 out object unused2)) {
                result = true;
            }

            // Warns only when neither invocation succeeded; in every case the method returns
            // without an error to the caller.
            if (!result) {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "BarItemTranslator.PerformClick: no item found to click");
                return;
            }
        }

        /// <summary>
        /// Resolves the id through the broker. Unlike the other lookups, a missing object is an
        /// error trace and an ArgumentNullException for parameter "o", not a fallback value, so
        /// every public method that calls this passes the exception on instead of returning its
        /// fallback.
        /// </summary>
        private object VerifyBarItem(ObjectUri o, string methodName) {
            object barItemObj = Broker.GetObjectFromId(o.Id);
            if (barItemObj == null) {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, LOG_MESSAGE_FAILED_TO_GET, methodName, BAR_ITEM_CLASS);
                throw new ArgumentNullException("o");
            }

            return barItemObj;
        }

        /// <summary>
        /// Picks the link the other methods work on: the first element of the item's Links
        /// property, which has to implement IList. A missing property, a value that is not a list,
        /// or an empty list gives false with a warning. An item shown in several places is always
        /// handled through its first link only.
        /// </summary>
        private bool GetItemLinkObject(object barItemObj, out object itemLink) {
            itemLink = null;

            object links = null;
            if (!Utilities.GetProperty(barItemObj,
                                                   null,
                                                   "Links",
                                                   out links,
                                                   BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static) ||
                links == null) {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, nameof(GetItemLinkObject), "'Links'");
                return false;
            }

            // The pattern match both tests for IList and binds the list, so Count and the indexer
            // are used without reflection.
            if (!(links is IList list)) {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, nameof(GetItemLinkObject), "Links as IList");
                return false;
            }

            if (list.Count == 0) {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, nameof(GetItemLinkObject), "'Links[0]'");
                return false;
            }

            // The first element is handed back as it is, with no null check, so callers that need
            // a non-null link have to test it themselves.
            itemLink = list[0];
            return true;
        }

        /// <summary>
        /// Goes from a link to the control that draws it: first the link's public Bar property,
        /// then that bar's BarControl property. Both values have to be non-null for the method to
        /// return true.
        /// </summary>
        private bool GetBarObject(object barItem, out object bar) {
            bar = null;

            object barObj = null;
            if (!Utilities.GetProperty(barItem,
                                                   null,
                                                   "Bar",
                                                   out barObj,
                                                   BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static) ||
                barObj == null) {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, nameof(GetBarObject), "'Bar'");
                return false;
            }

            // BarControl is looked up with NonPublic | Instance only, unlike every other lookup
            // here, because it is reached as a non-public instance property of the bar.
            if (!Utilities.GetProperty(barObj,
                                                   null,
                                                   "BarControl",
                                                   out bar,
                                                   BindingFlags.NonPublic | BindingFlags.Instance) ||
                bar == null) {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, nameof(GetBarObject), "'BarControl'");
                return false;
            }

            return true;
        }
    }
}
