/*
 * Maps the integer direction constants, -1 for none and 0 to 3 for the four sides, to their names.
 */
using RaltaRix;

namespace Torrovio.Xray
{
    public static class TypeAttributeDirection
    {
        public const int None = -1;
        public const int Left = 0;
        public const int Right = 1;
        public const int Top = 2;
        public const int Bottom = 3;

        /// <summary>
        /// Any other value, such as 4, gives null rather than a name.
        /// </summary>
        public static string GetNameOfValue(int value)
        {
            switch (value)
            {
                case None:
                    return "None";
                case Left:
                    return "Left";
                case Right:
                    return "Right";
                case Top:
                    return "Top";
                case Bottom:
                    return "Bottom";
                default:
                    return null;
            }
        }
    }
}
