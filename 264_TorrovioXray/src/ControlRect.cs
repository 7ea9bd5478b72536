using System;
using Newtonsoft.Json;

namespace Torrovio.Xray
{
    /// <summary>
    /// The rectangle of a control, in whole pixels relative to its container.
    /// </summary>
    [Serializable]
    public struct ControlRect
    {
        /// <summary>
        /// A rectangle of no position and no size.
        /// </summary>
        public static readonly ControlRect Empty = new ControlRect();

        public ControlRect(int x, int y, int width, int height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        /// <summary>
        /// A rectangle of fractional coordinates (WPF), rounded to whole pixels.
        /// </summary>
        public ControlRect(double x, double y, double width, double height)
            : this((int)Math.Round(x), (int)Math.Round(y), (int)Math.Round(width), (int)Math.Round(height))
        {
        }

        public int X { get; set; }

        public int Y { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }

        [JsonIgnore]
        public int Left => X;

        [JsonIgnore]
        public int Top => Y;

        [JsonIgnore]
        public int Right => X + Width;

        [JsonIgnore]
        public int Bottom => Y + Height;

        /// <summary>
        /// True when the given rectangle lies wholly inside this one.
        /// </summary>
        public bool Contains(ControlRect rect)
        {
            return X <= rect.X && rect.Right <= Right && Y <= rect.Y && rect.Bottom <= Bottom;
        }

        public override string ToString()
        {
            return $"{{X={X},Y={Y},Width={Width},Height={Height}}}";
        }
    }
}
