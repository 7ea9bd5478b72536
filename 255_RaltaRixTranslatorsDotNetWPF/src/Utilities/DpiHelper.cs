/*
 * Converts between WPF device-independent units and device pixels for a visual, and maps points
 * through visual-tree transforms. The scale is read from the TransformToDevice matrix of the
 * visual's PresentationSource. When the visual is not connected to a source, a temporary
 * HwndSource is created just to read the system matrix and is then disposed. The single-axis
 * conversions use only the diagonal entries M11 and M22, so any rotation or skew is ignored.
 * PointToRelative chains three steps to reach device pixels relative to the root: the transform up
 * to the root visual, the root visual's own transform, and the device matrix.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using System;
using System.Windows.Interop;

namespace RaltaRix.Translators.DotNet.WPF.Utilities
{
    public class DpiHelper
    {


        /// <summary>
        /// Transform X value in pixels given X in system device independent pixels.
        /// </summary>
        /// <param name="visual">Visual from which transforms should be retrieved.</param>
        /// <param name="x">X in system device independent pixels.</param>
        /// <returns>X in device pixels.</returns>
        public static int TransformXToPixels(Visual visual, double x)
        {
            Matrix transform = GetMatrix(visual);
            // Multiplies by the horizontal scale and truncates toward zero; at a scale of 1.5, x =
            // 10.5 gives 15.75 and then 15.
            return (int)(transform.M11 * x);
        }

        /// <summary>
        /// Transform Y value in pixels given Y in system device independent pixels.
        /// </summary>
        /// <param name="visual">Visual from which transforms should be retrieved.</param>
        /// <param name="y">Y in system device independent pixels.</param>
        /// <returns>Y in device pixels.</returns>
        public static int TransformYToPixels(Visual visual, double y)
        {
            Matrix transform = GetMatrix(visual);
            // Same as the X conversion but uses the vertical scale M22.
            return (int)(transform.M22 * y);
        }

        /// <summary>
        /// Transform from pixel width to dpi independent width.
        /// </summary>
        /// <param name="visual">Visual from which transforms should be retrieved.</param>
        /// <param name="x">Width in device pixels.</param>
        /// <returns>Width in device independent-pixels.</returns>
        public static double TransformPixelsToDpiX(Visual visual, int x)
        {
            Matrix transform = GetMatrix(visual);
            // Divides by the horizontal scale to go back to device-independent units; at a scale
            // of 1.5, 15 pixels gives 10.0.
            return x / transform.M11;
        }

        /// <summary>
        /// Transform from pixel height to dpi independent height.
        /// </summary>
        /// <param name="visual">Visual from which transforms should be retrieved.</param>
        /// <param name="y">Height in device pixels.</param>
        /// <returns>Height in device independent-pixels.</returns>
        public static double TransformPixelsToDpiY(Visual visual, int y)
        {
            Matrix transform = GetMatrix(visual);
            // Same as the X conversion but uses the vertical scale M22.
            return y / transform.M22;
        }

        /// <summary>
        /// Get size of the FrameworkElement given the DPI transform.
        /// </summary>
        /// <param name="element">FrameworkElement to retrieve size in pixels.</param>
        /// <returns>Size = (X,Y) in pixels.</returns>
        public static Size GetSizeInPixels(FrameworkElement element)
        {
            Matrix transform = GetMatrix(element);
            // ActualWidth and ActualHeight are the rendered size, so before layout has run they
            // are zero and the result is an empty size.
            Vector vectorInIndependentUnits = new Vector(element.ActualWidth, element.ActualHeight);
            // The size is transformed as a vector, so any translation in the matrix is ignored and
            // only the scale terms apply.
            return (Size)transform.Transform(vectorInIndependentUnits); 
        }

        public static int GetActualWidthInPixels(FrameworkElement element)
        {
            // Convert.ToInt32 rounds to the nearest integer, sending .5 to the even neighbour,
            // whereas the Transform*ToPixels methods truncate.
            return System.Convert.ToInt32(DpiHelper.GetSizeInPixels(element).Width);
        }

        public static int GetActualHeightInPixels(FrameworkElement element)
        {
            return System.Convert.ToInt32(DpiHelper.GetSizeInPixels(element).Height);
        }

        /// <summary>
        /// This transforms a point in units relative to the Visual to pixels
        /// relative to the screen that visual is rendered on
        /// </summary>
        /// <param name="visual">the visual that the point is relative to</param>
        /// <param name="point">point relative to the visual</param>
        /// <returns>the point in pixels relative to the screen the visual is rendered on</returns>
        public static Point TransformPointToPixels(Visual visual, Point point)
        {
            // Repeats the GetMatrix lookup inline. Only the scale is applied; the point is not
            // shifted by the visual's position on screen.
            Matrix m;
            double x, y;

            PresentationSource source = PresentationSource.FromVisual(visual);
            if (source != null)
            {
                m = source.CompositionTarget.TransformToDevice;
            }
            else
            {
                using (HwndSource tempSource = new HwndSource(new HwndSourceParameters()))
                {
                    m = tempSource.CompositionTarget.TransformToDevice;
                }
            }

            x = m.M11 * point.X;
            y = m.M22 * point.Y;

            // Coordinates are truncated to whole pixels but still returned as a Point of doubles.
            return new Point((int)x, (int)y);
        }
        /// <summary>
        /// Finds the root visual for the given visual. This will be window if the 
        /// visual being searched is in window. However, if the visual knows about
        /// a CompositionTarget, then that CompositionTarget's RootVisual should be
        /// used as the root visual.
        /// </summary>
        public static Visual GetRootVisual(Visual visual)
        {
            // Walks up the visual tree until it reaches a Window. If no Window is on the path the
            // loop ends at null, so a visual hosted outside a Window yields null.
            DependencyObject rootVisual = visual;

            while (!(rootVisual is System.Windows.Window) &&
                    rootVisual != null)
            {
                rootVisual = VisualTreeHelper.GetParent(rootVisual);
            }

            return (Visual)rootVisual;
        }

        /// <summary>
        /// Finds the root visual for the given visual. This will be window if the 
        /// visual being searched is in window. However, if the visual knows about
        /// a CompositionTarget, then that CompositionTarget's RootVisual should be
        /// used as the root visual.
        /// </summary>
        public static Visual GetRootVisualInternal(System.Windows.Media.Visual visual)
        {
            // Returns the presentation source's root visual instead of searching for a Window, and
            // throws when the visual has no source.
            PresentationSource source = PresentationSource.FromVisual(visual);

            if (source == null)
            {
                throw new InvalidOperationException("Visual_NoPresentationSource");
            }

            return source.RootVisual;
        }

       
        public static System.Windows.Point PointToRelative(System.Windows.Media.Visual visual, System.Windows.Point point)
        {
            PresentationSource source = PresentationSource.FromVisual(visual);

            if (source == null)
            {
                throw new InvalidOperationException("Visual_NoPresentationSource");
            }

            // TransformToAncestor maps from the visual's own coordinates up to the root visual's
            // coordinates.
            System.Windows.Media.GeneralTransform rootToVisual = visual.TransformToAncestor(source.RootVisual);

            // A missing transform and a failed transformation are reported with the same
            // exception.
            if ((rootToVisual == null) ||
                !rootToVisual.TryTransform(point, out point))
            {
                throw new InvalidOperationException("Visual_CannotTransformPoint");
            }

            // Applies the root visual's own transform and offset, then the device scale, giving
            // device pixels.
            point = RootToClient(point, source);
            return point;
        }

        /// <summary>
        /// Builds a matrix from the visual's render transform followed by its offset; a null visual
        /// or a null transform contributes identity.
        /// </summary>
        internal static System.Windows.Media.Matrix GetVisualTransform(System.Windows.Media.Visual v)
        {
            if (v != null)
            {
                // Get the matrix filling in for no value
                //
                System.Windows.Media.Matrix m = System.Windows.Media.Matrix.Identity;

                System.Windows.Media.Transform t = System.Windows.Media.VisualTreeHelper.GetTransform(v);
                if (t != null)
                {
                    System.Windows.Media.Matrix cm = t.Value;
                    m = System.Windows.Media.Matrix.Multiply(m, cm);
                }

                Vector offset = System.Windows.Media.VisualTreeHelper.GetOffset(v);

                // The translation is appended after the transform, so a point is transformed first
                // and then shifted; a scale of 2 with offset (10,5) maps (1,1) to (12,7).
                m.Translate(offset.X, offset.Y);

                return m;
            }

            return System.Windows.Media.Matrix.Identity;
        }

        public static System.Windows.Point TryApplyVisualTransform(System.Windows.Point point, System.Windows.Media.Visual v, bool inverse, bool throwOnError, out bool success)
        {
            // success becomes false only when the matrix has no inverse and throwOnError is false;
            // (0,0) is then returned. With throwOnError true, a singular matrix reaches Invert,
            // which throws InvalidOperationException. A null visual returns the point unchanged.
            success = true;
            if (v != null)
            {
                System.Windows.Media.Matrix visualTransform = GetVisualTransform(v);
                if (inverse)
                {
                    if (!throwOnError && !visualTransform.HasInverse)
                    {
                        success = false;
                        return new System.Windows.Point(0, 0);
                    }
                    visualTransform.Invert();
                }
                point = visualTransform.Transform(point);
            }
            return point;
        }

        // Transforms the given point up or down the visual tree (according to the value
        // of inverse) through the given visual..
        public static System.Windows.Point ApplyVisualTransform(System.Windows.Point point, System.Windows.Media.Visual v, bool inverse)
        {
            bool success = true;
            // The success flag is discarded; because throwOnError is true, any failure arrives as
            // an exception instead.
            return TryApplyVisualTransform(point, v, inverse, true /*throwOnError*/, out success);
        }

        public static System.Windows.Point RootToClient(System.Windows.Point point, PresentationSource presentationSource)
        {
            point = ApplyVisualTransform(point, presentationSource.RootVisual, false/*=inverse*/);
            // The device matrix turns the root-relative device-independent point into device
            // pixels.
            point = presentationSource.CompositionTarget.TransformToDevice.Transform(point);
            return point;
        }

 


        #region Private Methods
        /// <summary>
        /// Gets the DPI settings for a particular visual.
        /// If the passed Visual is null, then we return this default DPI transform
        /// See http://msdn.microsoft.com/en-us/library/ms772977(v=vs.85).aspx for more information (under
        /// "Typical Encodings")
        /// </summary>
        /// <param name="visual">Visual from which the source should be got from.</param>
        /// <returns>Matrix that represents the DPI transform.</returns>
        private static Matrix GetMatrix(Visual visual)
        {
            Matrix transform;

            // Creating an HwndSource makes a Win32 window, and the using block destroys it once
            // the matrix has been read, so each call on a disconnected visual pays that cost.
            PresentationSource source = PresentationSource.FromVisual(visual);
            if (source != null)
            {
                transform = source.CompositionTarget.TransformToDevice;
            }
            else
            {
                using (HwndSource temporarySource = new HwndSource(new HwndSourceParameters()))
                {
                    transform = temporarySource.CompositionTarget.TransformToDevice;
                }
            }

            return transform;
        }
        #endregion
    }
}
