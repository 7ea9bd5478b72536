// Stands in for the resources of RaltaRix.Adapters.Text.Design (Properties/Resources.resx, not in the tree): the
// three 16x16 images of the match rule list of the SESSION tab, drawn here. Magenta is the list's transparent colour.
using System.Drawing;

namespace RaltaRix.Adapters.Text.Design.Properties
{
    internal static class Resources
    {
        /// <summary>A rule that matches the screen: a green mark.</summary>
        internal static Bitmap Matched => Draw(Color.ForestGreen);

        /// <summary>A rule that does not match the screen: a red mark.</summary>
        internal static Bitmap NotMatched => Draw(Color.Firebrick);

        /// <summary>A rule not tried (the session is not connected): a grey mark.</summary>
        internal static Bitmap Unknown => Draw(Color.Gray);

        private static Bitmap Draw(Color color)
        {
            var bitmap = new Bitmap(16, 16);
            using (var graphics = Graphics.FromImage(bitmap))
            using (var brush = new SolidBrush(color))
            {
                graphics.Clear(Color.Magenta);
                graphics.FillEllipse(brush, 2, 2, 12, 12);
            }

            return bitmap;
        }
    }
}
