/*
 * Computes an area element's rectangle by offsetting its own base rectangle by the position of its
 * parent map element.
 */
using System.Drawing;

namespace RaltaRix.Adapters.Web
{
    public class HtmlAreaElement : HtmlElement
    {
        private HtmlMapElement mMap;

        public override Rectangle CalculateRectangle()
        {
            Rectangle rect = base.CalculateRectangle();

            if (Map != null)
            {
                Rectangle mapRect = Map.CalculateRectangle();

                // Only the position shifts: an area at (10,5) in a map at (100,200) becomes
                // (110,205), keeping its size.
                rect.X += mapRect.X;
                rect.Y += mapRect.Y;
            }

            return rect;
        }

        protected HtmlMapElement Map
        {
            get
            {
                // A parent that is not a map leaves this null, so the lookup repeats on each
                // access.
                if (mMap == null)
                {
                    mMap = Parent as HtmlMapElement;
                }

                return mMap;
            }
        }
    }
}
