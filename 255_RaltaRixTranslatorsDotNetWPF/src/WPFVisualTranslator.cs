/*
 * Bridges WPF Visual objects into the virtual-control layer. The broker resolves an ObjectUri to
 * the live object, and this translator answers geometry, naming, text and label-matching queries
 * for it. Every screen-position getter goes through GetScreenRectangle, which maps the visual's
 * descendant bounds to the screen with PointToScreen. It returns an empty rectangle for anything
 * not connected to a presentation source. WPF-unit bounds are instead measured relative to the
 * nearest ancestor that a registered translator supports, and they are set by adjusting Margin,
 * Width and Height. Color values are converted between the System.Drawing and WPF Color types in
 * both directions.
 */
using Torrovio.Remoting.ExpressTranslators;
using RaltaRix.Adapters.DotNet.Interfaces;
using RaltaRix.Translators.DotNet.Virtual;
using RaltaRix.Virtual.Interfaces;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows;
using System.Windows.Media;
using Torrovio.Interop;

namespace RaltaRix.Translators.DotNet.WPF
{
    using TraceLevel = Torrovio.Interop.TraceLevel;
    /// <summary>
    /// Provides the translator for WPF visuals.
    /// </summary>
    /// <seealso cref="RaltaRix.Translators.DotNet.Virtual.BaseDotNetTranslator" />
    /// <seealso cref="RaltaRix.Adapters.DotNet.Interfaces.IWPFVisual" />
    public class WPFVisualTranslator : BaseDotNetTranslator, IWPFVisual
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WPFVisualTranslator"/> class.
        /// </summary>
        /// <param name="virtualBroker">The virtual broker that is used by this instance to manage virtual objects and virtual method calls.</param>
        public WPFVisualTranslator(CVirtualBroker virtualBroker, Torrovio.Remoting.IInvokeManagementService invokeManagementService)
            : base(virtualBroker, invokeManagementService)
        {
        }

        /// <summary>
        /// Determines whether the specified object is supported by this translator.
        /// </summary>
        /// <param name="o">The target object.</param>
        /// <returns>
        /// true if the target object is supported by this translator; otherwise, false.
        /// </returns>
        public override bool Supports(object o)
        {
            // Accepts only instances of Visual or its subclasses, such as FrameworkElement and
            // Window; null is rejected before the type test.
            if (o == null)
            {
                return false;
            }

            if (o is System.Windows.Media.Visual)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Gets the translator for a dotnet object.
        /// </summary>
        /// <param name="o">The dotnet object.</param>
        /// <returns>The translator for the dotnet object; otherwise, the dotnet object.</returns>
        public override CVirtualControlTranslator GetTranslator(object o)
        {
            if (Supports(o))
            {
                // The same instance is returned for every supported object, so one translator
                // serves all visuals.
                return this;
            }

            return null;
        }

        /// <summary>
        /// Returns the .Net name of the virtual interface.
        /// </summary>
        /// <param name="o">The dotNet object.</param>
        /// <returns>The .Net name of the virtual interface; otherwise, an empty string.</returns>
        public override string VirtualInterfaceTypeName(object o)
        {
            if (Supports(o))
            {
                // The string is an assembly-qualified name in the "TypeName, AssemblyName" form
                // that Type.GetType accepts.
                return "RaltaRix.Adapters.DotNet.Interfaces.IWPFVisual, RaltaRix.Adapters.DotNet.Interfaces";
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns the .Net name of the target interface for this instance.
        /// </summary>
        /// <param name="o">The dotNet object.</param>
        /// <returns>
        /// The .Net class name of the target interface; otherwise, an empty string.
        /// </returns>
        public override string TargetTypeName(object o)
        {
            if (Supports(o))
            {
                return "RaltaRix.Adapters.DotNet.WPF.Visual, RaltaRix.Adapters.DotNet";
            }

            return string.Empty;
        }

        /// <summary>
        /// Gets the WPF units (96 DPI) bounds of an .Net object.
        /// </summary>
        /// <param name="o">The .Net object.</param>
        /// <returns>The bounds of the .Net object.</returns>
        public virtual System.Drawing.Rectangle GetWPFUnitsBounds(ref ObjectUri o)
        {
            // Anything the broker cannot resolve to a Visual yields an empty rectangle rather than
            // an exception.
            var obj = Broker.GetObject(o) as Visual;
            if (obj == null)
            {
                return new System.Drawing.Rectangle(0, 0, 0, 0);
            }

            return this.GetBoundsInternal(obj);
        }

        /// <summary>
        /// Sets the WPF units (96 DPI) bounds of an .Net object, relative to its supported parent.
        /// </summary>
        /// <param name="o">The .Net object.</param>
        /// <param name="value">The bounds to set.</param>
        public virtual void SetWPFUnitsBounds(ref ObjectUri o, ref System.Drawing.Rectangle value)
        {
            // Only FrameworkElement has Margin, Width and Height, so any other object is left
            // untouched.
            var target = Broker.GetObject(o) as FrameworkElement;
            if (target == null)
            {
                return;
            }

            System.Drawing.Rectangle current = this.GetBoundsInternal(target);
            Thickness margin = target.Margin;
            // Moves the element by shifting its left and top margins by the gap between the
            // requested and the current position. With current X 40, requested X 50 and a left
            // margin of 5, the new left margin is 15. The right and bottom margins are kept.
            target.Margin = new Thickness(margin.Left + value.X - current.X, margin.Top + value.Y - current.Y, margin.Right, margin.Bottom);
            // Width and Height set explicit sizes in device-independent units, replacing any size
            // the layout would have chosen.
            target.Width = value.Width;
            target.Height = value.Height;
        }

        /// <summary>
        /// Activates the WPF object.
        /// </summary>
        /// <param name="o">The .Net object.</param>
        public override void Activate(ref ObjectUri o)
        {
        }

        /// <summary>
        /// Attaches to the WPF object.
        /// </summary>
        /// <param name="o">The dotnet object.</param>
        public override void Attach(ref ObjectUri o)
        {
        }

        /// <summary>
        /// Detaches from the WPF object.
        /// </summary>
        /// <param name="o">The dotnet object.</param>
        public override void Detach(ref ObjectUri o)
        {
        }

        /// <summary>
        /// Gets the bottom location (screen coordinates) of the WPF object.
        /// </summary>
        /// <param name="o">The dotnet object.</param>
        /// <returns>The bottom location of the WPF object. The returned location is relative to the physical screen.</returns>
        public override int GetBottom(ref ObjectUri o)
        {
            // Like the other edge getters, this rebuilds the whole screen rectangle on every call.
            return this.GetScreenRectangle(ref o).Bottom;
        }

        /// <summary>
        /// Gets the bounds (screen coordinates) of the WPF object.
        /// </summary>
        /// <param name="o">The dotnet object.</param>
        /// <returns>The bounds of the WPF object. The returned rectangle is relative to the physical screen.</returns>
        public override System.Drawing.Rectangle GetBounds(ref ObjectUri o)
        {
            var visual = Broker.GetObject(o) as Visual;
            if (visual == null)
            {
                // Unlike GetScreenRectangle, a non-Visual throws here instead of giving an empty
                // rectangle.
                throw new ArgumentException("Object isn't a Visual");
            }

            // The position is the parent-relative offset scaled to pixels, while width and height
            // come from the screen rectangle.
            var offset = VisualTreeHelper.GetOffset(visual);

            int x = RaltaRix.Translators.DotNet.WPF.Utilities.DpiHelper.TransformXToPixels(visual, offset.X);
            int y = RaltaRix.Translators.DotNet.WPF.Utilities.DpiHelper.TransformYToPixels(visual, offset.Y);
            var r = this.GetScreenRectangle(ref o);

            return new System.Drawing.Rectangle(x, y, r.Width, r.Height);
        }

        /// <summary>
        /// Gets the client rectangle of the WPF object.
        /// </summary>
        /// <param name="o">The dotnet object.</param>
        /// <returns>The client rectangle of the WPF object.</returns>
        public override System.Drawing.Rectangle GetClientRectangle(ref ObjectUri o)
        {
            System.Drawing.Rectangle r = GetScreenRectangle(ref o);

            // The client area is the screen rectangle's size anchored at (0,0).
            return new System.Drawing.Rectangle(0, 0, r.Width, r.Height);
        }

        /// <summary>
        /// Gets a value indicating whether the WPF object is enabled.
        /// </summary>
        /// <param name="o">The dotnet object.</param>
        /// <returns>
        /// true if the WPF object is enabled; otherwise, false.
        /// </returns>
        public override bool GetEnabled(ref ObjectUri o)
        {
            // Always reports enabled, whatever the visual's state.
            return true;
        }

        /// <summary>
        /// Returns the file references used by this WPF object.
        /// </summary>
        /// <param name="o">The dotnet object.</param>
        /// <returns>A semi-colon delimited string of file names that this WPF object uses.</returns>
        public override string GetFileReferences(ref ObjectUri o)
        {
            return string.Empty;
        }

        /// <summary>
        /// Gets a value indicating whether the WPF object is the system focus.
        /// </summary>
        /// <param name="o">The dotnet object.</param>
        /// <returns>
        /// true if the WPF object has the system focus; otherwise, false.
        /// </returns>
        public override bool GetFocused(ref ObjectUri o)
        {
            // Always reports not focused.
            return false;
        }

        /// <summary>
        /// Gets the height of the WPF object.
        /// </summary>
        /// <param name="o">The dotnet object.</param>
        /// <returns>The height of the WPF object.</returns>
        public override int GetHeight(ref ObjectUri o)
        {
            return this.GetScreenRectangle(ref o).Height;
        }

        /// <summary>
        /// Returns the ID of the WPF window.
        /// </summary>
        /// <param name="o">The dotnet object.</param>
        /// <returns>The ID of the WPF window; otherwise, String.Empty.</returns>
        public override string GetId(ref ObjectUri o)
        {
            return string.Empty;
        }

        /// <summary>
        /// Returns an array of labels ordinally closest to the WPF object. Matches are based on location plus a variable tolerance.
        /// </summary>
        /// <param name="o">The dotnet object.</param>
        /// <param name="peers">The labels that will be matched.</param>
        /// <param name="mode">The location mode used to match peer labels.</param>
        /// <param name="tolerance">The matching tolerance.</param>
        /// <returns>An array of label objects ordinally closest to the WPF object based on screen coordinates.</returns>
        public override ObjectUri[] GetLabels(ref ObjectUri o, ObjectUri[] peers, LocationMode mode, Int32 tolerance)
        {
            // peers.Length is read here, so a null peers array throws NullReferenceException
            // before any matching starts.
            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, "WPFVisualTranslator.GetLabels() Object to match: {0}, peers count {1}",o.Id,peers.Length);

            List<ObjectUri> fits = new List<ObjectUri>();

            for (int i = 0; i < peers.Length; i++)
            {
                // The mode is checked inside the loop. An unsupported mode therefore throws on the
                // first peer, while an empty peers array simply returns an empty result.
                switch (mode)
                {
                    case LocationMode.Left:
                        // Left: the peer's right edge must lie within tolerance of the object's
                        // left edge, and the two must overlap vertically. The comparisons are
                        // strict, so edges that only touch do not count. With object left 100,
                        // peer right 97 and tolerance 5, |3| < 5 fits.
                        if ((Math.Abs(GetLeft(ref o) - GetRight(ref peers[i])) < tolerance) &&
                            (GetTop(ref o) < GetBottom(ref peers[i])) &&
                            (GetBottom(ref o) > GetTop(ref peers[i])))
                        {
                            fits.Add(peers[i]);
                        }
                        break;
                    case LocationMode.Above:
                        // Above: the peer's bottom must lie within tolerance of the object's top,
                        // and the two must overlap horizontally.
                        if ((Math.Abs(GetTop(ref o) - GetBottom(ref peers[i])) < tolerance) &&
                            (GetLeft(ref o) < GetRight(ref peers[i])) &&
                            (GetRight(ref o) > GetLeft(ref peers[i])))
                        {
                            fits.Add(peers[i]);
                        }
                        break;
                    case LocationMode.Below:
                        // Below: the peer's top must lie within tolerance of the object's bottom,
                        // and the two must overlap horizontally.
                        if ((Math.Abs(GetTop(ref peers[i]) - GetBottom(ref o)) < tolerance) &&
                            (GetLeft(ref o) < GetRight(ref peers[i])) &&
                            (GetRight(ref o) > GetLeft(ref peers[i])))
                        {
                            fits.Add(peers[i]);
                        }
                        break;
                    case LocationMode.Right:
                        // Right: the peer's left edge must lie within tolerance of the object's
                        // right edge, and the two must overlap vertically.
                        if ((Math.Abs(GetLeft(ref peers[i]) - GetRight(ref o)) < tolerance) &&
                            (GetTop(ref o) < GetBottom(ref peers[i])) &&
                            (GetBottom(ref o) > GetTop(ref peers[i])))
                        {
                            fits.Add(peers[i]);
                        }
                        break;
                    default:
                        // Reached only for a LocationMode value other than the four handled above.
                        throw new ArgumentException("WPFVisualTranslator.GetLabels() Unsupported LocationMode" + mode.ToString());
                }
            }
            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, "WPFVisualTranslator.GetLabels() Found {0} matches", fits.Count);
            // Matches keep the order of the peers array; they are not sorted by distance.
            return fits.ToArray();
        }

        /// <summary>
        /// Gets the left location (screen coordinates) of the WPF object.
        /// </summary>
        /// <param name="o">The dotnet object.</param>
        /// <returns>The left location of the WPF object. The returned location is relative to the physical screen.</returns>
        public override int GetLeft(ref ObjectUri o)
        {
            return this.GetScreenRectangle(ref o).Left;
        }

        /// <summary>
        /// Returns the name of the WPF object.
        /// </summary>
        /// <param name="o">The dotnet object.</param>
        /// <returns>The name of the WPF object; otherwise, String.Empty.</returns>
        public override string GetName(ref ObjectUri o)
        {
            var obj = Broker.GetObject(o) as Visual;
            if (obj == null)
            {
                return "Not a Visual";
            }
            // Returns the runtime type name, for example "Button", not the element's Name
            // property.
            return obj.GetType().Name;
        }

        /// <summary>
        /// Gets the right location (screen coordinates) of the WPF object.
        /// </summary>
        /// <param name="o">The dotnet object.</param>
        /// <returns>The right location of the WPF object. The returned location is relative to the physical screen.</returns>
        public override int GetRight(ref ObjectUri o)
        {
            return this.GetScreenRectangle(ref o).Right;
        }

        /// <summary>
        /// Gets the rectangle screen coordinates.
        /// </summary>
        /// <param name="o">The dotnet object.</param>
        /// <returns>
        /// The rectangle of the specified dotnet object.
        /// </returns>
        public override System.Drawing.Rectangle GetScreenRectangle(ref ObjectUri o)
        {
            // Non-Visuals, and visuals with no presentation source, give a zero-sized rectangle at
            // (0,0).
            var visual = Broker.GetObject(o) as Visual;
            if (visual == null)
            {
                return default(System.Drawing.Rectangle);
            }

            // PointToScreen needs the visual to be connected to a PresentationSource, which this
            // check ensures. GetVisible always returns true in this class, but a subclass can
            // override it.
            if (GetVisible(ref o) && PresentationSource.FromVisual(visual) != null)
            {
                // GetDescendantBounds covers the visual's own content and all its descendants, in
                // the visual's local coordinates.
                System.Windows.Rect r = VisualTreeHelper.GetDescendantBounds(visual);
                System.Windows.Point tl = visual.PointToScreen(new System.Windows.Point(r.X, r.Y));
                System.Windows.Point dr = visual.PointToScreen(new System.Windows.Point(r.X + r.Width, r.Y + r.Height));
                // Width and height are the truncated difference of the two mapped corners; corners
                // at (100.7, 50.2) and (300.9, 80.6) give (100, 50, 200, 30).
                return new System.Drawing.Rectangle((int)tl.X, (int)tl.Y, (int)(dr.X - tl.X), (int)(dr.Y - tl.Y));
            }
            else
            {
                return default(System.Drawing.Rectangle);
            }
        }

        /// <summary>
        /// Gets the text of the WPF object.
        /// </summary>
        /// <param name="o">The dotnet object.</param>
        /// <returns>The text of the WPF object.</returns>
        public override string GetText(ref RaltaRix.Virtual.Interfaces.ObjectUri o)
        {
            var obj = Broker.GetObject(o) as Visual;
            if (obj == null)
            {
                return "Not a Visual";
            }
            // A resolved Visual reports no text.
            return string.Empty;
        }

        /// <summary>
        /// Gets the text of target object clipped to the buffer size specified.
        /// </summary>
        /// <param name="o">The dotnet object.</param>
        /// <param name="bufferSize">The buffer size.</param>
        /// <returns>The clipped text of the target object.</returns>
        public override string GetTextBuffer(ref RaltaRix.Virtual.Interfaces.ObjectUri o, int bufferSize)
        {
            return string.Empty;
        }

        /// <summary>
        /// Gets the top location of the WPF object.
        /// </summary>
        /// <param name="o">The dotnet object.</param>
        /// <returns>The top location of the WPF object. The returned location is relative to the physical screen.</returns>
        public override int GetTop(ref ObjectUri o)
        {
            return this.GetScreenRectangle(ref o).Top;
        }

        /// <summary>
        /// Gets the VirtualClass name of the WPF object.
        /// </summary>
        /// <param name="o">The dotnet object.</param>
        /// <returns>The VirtualClass name of the WPF object.</returns>
        public override string GetVirtualClassName(ref RaltaRix.Virtual.Interfaces.ObjectUri o)
        {
            ulong id = o.Id;
            // Resolves the object by its numeric id through the broker field and reports its
            // runtime type name.
            object obj = mVirtualBroker.GetObjectFromId(id);

            return obj.GetType().Name;
        }

        /// <summary>
        /// Gets a value indicating whether the WPF object is visible.
        /// </summary>
        /// <param name="o">The dotnet object.</param>
        /// <returns>
        /// true if the WPF object is visible; otherwise, false.
        /// </returns>
        public override bool GetVisible(ref ObjectUri o)
        {
            return true;
        }

        /// <summary>
        /// Gets the width of the WPF object.
        /// </summary>
        /// <param name="o">The dotnet object.</param>
        /// <returns>The width of the WPF object.</returns>
        public override int GetWidth(ref ObjectUri o)
        {
            return this.GetScreenRectangle(ref o).Width;
        }

        /// <summary>
        /// Subscribes the translator to events raised by the specified object.
        /// </summary>
        /// <param name="o">The object.</param>
        public override void SubscribeToEvents(object o)
        {
        }

        /// <summary>
        /// Removes the translator to events as a sink for the specified object.
        /// </summary>
        /// <param name="o">The object.</param>
        public override void UnSubscribeToEvents(object o)
        {
            // Removes every sink the base class holds for the object, although SubscribeToEvents
            // adds none here.
            base.RemoveAllSinks(o);
        }

        /// <summary>
        /// Called after a method invocation on the underlying .Net object to convert the return value (if needed) to the return value that will be returned to VirtualClass via TranslatorBroker.
        /// </summary>
        /// <param name="returnValue">The return value.</param>
        /// <returns>
        /// The converted value.
        /// </returns>
        protected override object ConvertReturnValue(object returnValue)
        {
            // WPF Color values become System.Drawing.Color with the same alpha, red, green and
            // blue bytes; all other values go to the base conversion.
            if (returnValue is System.Windows.Media.Color)
            {
                System.Windows.Media.Color color = (System.Windows.Media.Color)returnValue;
                return System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
            }
            return base.ConvertReturnValue(returnValue);
        }

        /// <summary>
        /// Handles types of conversions ExpressBroker may not handle on its own.
        /// </summary>
        /// <param name="objectInfo">The object information.</param>
        /// <param name="destinationType">The destination type.</param>
        /// <param name="convertedValue">The converted value.</param>
        /// <returns>True if the conversion was handled; otherwise false.</returns>
        protected override bool TrySpecialConversion(ObjectInfo objectInfo, Type destinationType, out object convertedValue)
        {
            convertedValue = null;

            // Nullable destinations are unwrapped, so a Color? destination is handled like Color.
            Type underlyingType = Nullable.GetUnderlyingType(destinationType);
            if (underlyingType != null)
                destinationType = underlyingType;

            // Convert Color
            if (objectInfo.TypeName == "Color" && destinationType == typeof(System.Windows.Media.Color))
            {
                System.Drawing.Color sysColor = (System.Drawing.Color)ObjectInfoHelper.ConvertToActualObject(objectInfo, null);
                convertedValue = System.Windows.Media.Color.FromArgb(sysColor.A, sysColor.R, sysColor.G, sysColor.B);
                return true;
            }

            // false tells the caller to fall back to its normal conversion.
            return false;
        }



        /// <summary>
        /// Gets the bounds of visual.
        /// </summary>
        /// <param name="visual">The visual.</param>
        /// <returns>The object's bounds relative to its supported parent.</returns>
        private System.Drawing.Rectangle GetBoundsInternal(Visual visual)
        {
            // Visuals that are not FrameworkElements, and visuals with no supported ancestor, both
            // give an empty rectangle.
            FrameworkElement target = visual as FrameworkElement;
            if (target == null)
            {
                return new System.Drawing.Rectangle(0, 0, 0, 0);
            }

            Visual ancestor = this.GetSupportedParent(visual) as Visual;
            if (ancestor == null)
            {
                return new System.Drawing.Rectangle(0, 0, 0, 0);
            }

            // Mapping the element's origin into the ancestor's coordinates gives its position in
            // device-independent units. The size is the rendered ActualWidth and ActualHeight,
            // truncated to integers.
            System.Windows.Point relTopLeft = target.TransformToAncestor(ancestor).Transform(new System.Windows.Point(0, 0));

            System.Drawing.Size size = new System.Drawing.Size((int)target.ActualWidth, (int)target.ActualHeight);

            return new System.Drawing.Rectangle(new System.Drawing.Point((int)relTopLeft.X, (int)relTopLeft.Y),size);
        }

        /// <summary>
        /// Gets the first parent of the specified dependency object which can be supported by any registered translator
        /// </summary>
        /// <param name="d">The d.</param>
        /// <returns></returns>
        private DependencyObject GetSupportedParent(DependencyObject d)
        {
            // Climbs the visual tree recursively, skipping unsupported parents, and returns null
            // once it passes the root.
            var parent = VisualTreeHelper.GetParent(d);
            if (parent == null)
            {
                return null;
            }

            if (!IsSupported(parent))
            {
                return GetSupportedParent(parent);
            }

            return parent;
        }

        /// <summary>
        /// Determines whether the specified object is supported.
        /// </summary>
        /// <param name="o">The o.</param>
        /// <returns></returns>
        private bool IsSupported(object o)
        {
            // A parent counts as supported if some registered translator supports it, or if the
            // broker already tracks it and its id is a virtual control.
            if (Broker.Supports(o))
            {
                return true;
            }

            return Broker.ContainsObject(o) && Broker.IsVirtualControl(Broker.GetObjectId(o));
        }

    }
}
