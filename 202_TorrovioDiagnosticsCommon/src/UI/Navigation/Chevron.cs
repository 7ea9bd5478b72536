/*
 * Draws one segment of a row of chevrons: a thin black outline with a Background fill. The left
 * edge is flat for the Left segment and notched otherwise, and the right edge is flat for the
 * Right segment and pointed otherwise. OnRender recomputes all geometry from ActualWidth and
 * ActualHeight on each pass. It then centres the text and, when ShowCheck is set, places a shared
 * check image beside it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Torrovio.Diagnostics.Common.UI.Navigation;

public class Chevron : Label, IChevron
{
    private const double THICKNESS = .5;
    private const int MARGIN = 5;
    private const int ARROW_WIDTH = 15;

    /// <summary>
    /// Loaded once in the static constructor and shared by every instance.
    /// </summary>
    private static readonly BitmapImage sCheckMarkImage;

    private string mText;

    private double mTextSize;

    private Position mChevronPosition;

    private Pen mLinePen;

    private Typeface mOpenSans;

    public bool ShowCheck { get; set; }

    static Chevron()
    {
        sCheckMarkImage = new BitmapImage(new Uri("pack://application:,,,/Torrovio.Product;Component/202_TorrovioDiagnosticsCommon/src/Images/Navigation/CheckAdd.png"));
    }

    public Chevron(string text, Position position)
    {
        // Lets a style keyed to Chevron apply in place of the Label one.
        DefaultStyleKey = typeof(Chevron);
        mText = text;
        mTextSize = 14;
        mChevronPosition = position;
        mLinePen = new Pen(Brushes.Black, THICKNESS);
        mOpenSans = new Typeface(new FontFamily("OpenSans"), FontStyles.Normal, FontWeights.Normal, FontStretches.Normal);
    }

    protected override void OnRender(DrawingContext drawingContext)
    {
        base.OnRender(drawingContext);
        double top = MARGIN;
        double bottom = ActualHeight - MARGIN;
        double vCenter = ActualHeight / 2;
        // Outer edges sit MARGIN inside the control and inner edges MARGIN outside it. With
        // ActualWidth 200 and ActualHeight 40, a Middle segment gets left -5, right 205, top 5,
        // bottom 35 and vCenter 20. A Left segment gets left 5, and a Right one gets right 195.
        double left = (mChevronPosition == Position.Left) ? MARGIN : -MARGIN;
        double right = ActualWidth - ((mChevronPosition == Position.Right) ? MARGIN : -MARGIN);

        // The outline is drawn as four edges. The Right segment's top and bottom run the full
        // width, and the others stop ARROW_WIDTH short so they meet the arrow point.
        switch (mChevronPosition)
        {
            case Position.Right:
                drawingContext.DrawLine(mLinePen, new Point(left, top), new Point(right, top));
                break;

            default:
                drawingContext.DrawLine(mLinePen, new Point(left, top), new Point(right - ARROW_WIDTH, top));
                break;
        }

        switch (mChevronPosition)
        {
            case Position.Left:
                drawingContext.DrawLine(mLinePen, new Point(left, top), new Point(left, bottom));
                break;

            default:
                // Draws the notch from the top corner in to left plus ARROW_WIDTH at mid-height
                // and back to the bottom corner, e.g. (-5,5) to (10,20) to (-5,35).
                drawingContext.DrawLine(mLinePen, new Point(left, top), new Point(left + ARROW_WIDTH, vCenter));
                drawingContext.DrawLine(mLinePen, new Point(left + ARROW_WIDTH, vCenter), new Point(left, bottom));
                break;
        }

        switch (mChevronPosition)
        {
            case Position.Right:
                drawingContext.DrawLine(mLinePen, new Point(left, bottom), new Point(right, bottom));
                break;

            default:
                drawingContext.DrawLine(mLinePen, new Point(left, bottom), new Point(right - ARROW_WIDTH, bottom));
                break;
        }

        switch (mChevronPosition)
        {
            case Position.Right:
                drawingContext.DrawLine(mLinePen, new Point(right, top), new Point(right, bottom));
                break;

            default:
                // Draws the arrow point reaching right at mid-height, e.g. (190,5) to (205,20) to
                // (190,35) for the Middle segment above.
                drawingContext.DrawLine(mLinePen, new Point(right - ARROW_WIDTH, top), new Point(right, vCenter));
                drawingContext.DrawLine(mLinePen, new Point(right, vCenter), new Point(right - ARROW_WIDTH, bottom));
                break;
        }

        // The fill uses no pen and is inset by .5 from the outline. A body rectangle covers the
        // space between notch and point, and triangles fill the point and the two wedges beside
        // the notch.
        switch (mChevronPosition)
        {
            case Position.Left:
                {
                    drawingContext.DrawRectangle(Background, null, new Rect(new Point(left + .5, top + .5), new Point(right - ARROW_WIDTH, bottom - .5)));
                    DrawTriangle(drawingContext, new Point(right - ARROW_WIDTH, top + .5), new Point(right - ARROW_WIDTH, bottom - .5), new Point(right - .5, vCenter));
                    break;
                }

            case Position.Right:
                {
                    drawingContext.DrawRectangle(Background, null, new Rect(new Point(left + ARROW_WIDTH, top + .5), new Point(right - .5, bottom - .5)));
                    // The notch wedges reach one unit past the rectangle's left edge at left plus
                    // ARROW_WIDTH, so the two fills overlap.
                    DrawTriangle(drawingContext, new Point(left + .5, top + .5), new Point(left + ARROW_WIDTH + 1, top + .5), new Point(left + ARROW_WIDTH + 1, vCenter));
                    DrawTriangle(drawingContext, new Point(left + .5, bottom - .5), new Point(left + ARROW_WIDTH + 1, bottom - .5), new Point(left + ARROW_WIDTH + 1, vCenter));
                    break;
                }

            case Position.Middle:
                {
                    drawingContext.DrawRectangle(Background, null, new Rect(new Point(left + ARROW_WIDTH, top + .5), new Point(right - ARROW_WIDTH, bottom - .5)));
                    DrawTriangle(drawingContext, new Point(right - ARROW_WIDTH, top + .5), new Point(right - ARROW_WIDTH, bottom - .5), new Point(right - .5, vCenter));
                    DrawTriangle(drawingContext, new Point(left + .5, top + .5), new Point(left + ARROW_WIDTH + 1, top + .5), new Point(left + ARROW_WIDTH + 1, vCenter));
                    DrawTriangle(drawingContext, new Point(left + .5, bottom - .5), new Point(left + ARROW_WIDTH + 1, bottom - .5), new Point(left + ARROW_WIDTH + 1, vCenter));
                    break;
                }
        }

        FormattedText formattedText = new(mText, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, mOpenSans, mTextSize, Foreground, VisualTreeHelper.GetDpi(this).PixelsPerDip);
        // Centres the text: a 60-wide text in a 200-wide control starts at X 70.
        Point textPoint = new()
        {
            X = (ActualWidth / 2) - (formattedText.Width / 2),
            Y = (ActualHeight / 2) - (formattedText.Height / 2)
        };

        drawingContext.DrawText(formattedText, textPoint);

        if (ShowCheck)
        {
            Rect imageRect = new()
            {
                Height = formattedText.Height,
                Width = formattedText.Height
            };
            // The check image is a square as tall as the text, ending 10 units before the text
            // starts: text height 19 at X 70 gives an image spanning X 41 to 60.
            imageRect.X = textPoint.X - imageRect.Width - 10;
            imageRect.Y = textPoint.Y;
            drawingContext.DrawImage(sCheckMarkImage, imageRect);
        }
    }

    public void UpdateNow()
    {
        // ShowCheck is a plain property that invalidates nothing on its own. Collapsing and
        // re-showing the control forces it back through layout.
        Visibility = Visibility.Collapsed;
        Visibility = Visibility.Visible;
    }

    private void DrawTriangle(DrawingContext drawingContext, Point point1, Point point2, Point point3)
    {
        StreamGeometry streamGeometry = new();
        using (StreamGeometryContext geometryContext = streamGeometry.Open())
        {
            // Starts a filled, closed figure. Its segments are added unstroked, so only the
            // Background fill shows.
            geometryContext.BeginFigure(point1, isFilled: true, isClosed: true);

            PointCollection collection = new()
            {
                point2,
                point3
            };
            geometryContext.PolyLineTo(collection, false, false);
        }

        // Makes the geometry read-only before it goes to the drawing context.
        streamGeometry.Freeze();
        drawingContext.DrawGeometry(Background, null, streamGeometry);
    }

    /// <summary>
    /// These explicit IChevron members map onto the inherited Control brushes, so setting them
    /// through the interface restyles this Label.
    /// </summary>
    Brush IChevron.Background
    {
        get => Background;
        set => Background = value;
    }

    Brush IChevron.Foreground
    {
        get => Foreground;
        set => Foreground = value;
    }

    public enum Position
    {
        Left,
        Middle,
        Right
    }
}
