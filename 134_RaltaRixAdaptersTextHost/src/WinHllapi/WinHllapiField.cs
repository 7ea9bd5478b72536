/*
 * Represents one field on a WinHLLAPI screen and picks how its raw attribute data is parsed from
 * the session's screen type. The four 3270 models use 3270 parsing and the two 5250 models use
 * 5250 parsing.
 */
#region Using Directives

using System;

using RaltaRix.Adapters.Text.NativeClasses;
using RaltaRix.Adapters.Text.WinHllapi;

#endregion Using Directives

namespace RaltaRix.Adapters.Text.Host.WinHllapi
{
    public class WinHllapiField : NativeField
    {
        /// <param name="position"></param>
        /// <param name="length"></param>
        /// <param name="screen"></param>
        /// <param name="rawAttributeData"></param>
        public WinHllapiField(int position, int length, NativeScreen screen, object rawAttributeData)
            : base(position, length, screen, rawAttributeData)
        {
        }

        protected override void ParseAttributes()
        {
            // The screen type is turned into a string and parsed as WinHllapiHostType, so it must
            // match a name in that enum or Enum.Parse throws.
            var hostType = (WinHllapiHostType) Enum.Parse(typeof (WinHllapiHostType), mScreen.Session.ScreenType.ToString());
            // UNIX and Custom match no case, so no attributes are parsed for them.
            switch (hostType)
            {
                case WinHllapiHostType.TN3270m2:
                case WinHllapiHostType.TN3270m3:
                case WinHllapiHostType.TN3270m4:
                case WinHllapiHostType.TN3270m5:
                    Parse3270Attributes();
                    break;
                case WinHllapiHostType.TN5250m2:
                case WinHllapiHostType.TN5250m5:
                    Parse5250Attributes();
                    break;
            }
        }
    }
}
