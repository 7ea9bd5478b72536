/*
 * Carries a browser window's position, size, state, active tab title and creation time as plain
 * JSON fields, with two JsonIgnore helpers that derive a Rectangle and a DateTime from them.
 */
using Newtonsoft.Json;
using System.Drawing;
using System;

namespace RaltaRix.Adapters.Web.WebBase
{
    public class BrowserWindowDescriptor
    {
        public int X;
        public int Y;
        public int Width;
        public int Height;

        public bool IsFocused;
        public bool IsMinimized;
        public bool IsMaximized;

        public string ActiveTabTitle;
        public string CreationTimeIso;

        [JsonIgnore]
        public Rectangle ScreenRectangle
        {
            get
            {
                return new Rectangle(X, Y, Width, Height);
            }
        }

        [JsonIgnore]
        public DateTime CreationDateTime
        {
            get
            {
                // Parsed on every read, so a missing or malformed CreationTimeIso throws here
                // rather than during deserialization.
                return DateTime.Parse(CreationTimeIso);
            }
        }
    }
}
