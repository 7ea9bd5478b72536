/*
 * Represents one field of an EXTRA screen, shifting its position and length into the form EXTRA
 * reports and choosing an attribute parser by the session's host type. ParseAttributes reads the
 * session's ScreenType, maps it onto EXTRACOMHostType by name, and sends 3270 models to
 * Parse3270Attributes and 5250 models to Parse5250Attributes.
 */
using System;
using RaltaRix.Adapters.Text.Utilities;
using RaltaRix.Adapters.Text.NativeClasses;

namespace RaltaRix.Adapters.Text.Host.AttachmateWRQ.EXTRA.COM
{
    public class EXTRACOMField : NativeField
    {
        #region Constructors
        public EXTRACOMField(int position, int length, NativeScreen screen, object rawAttributeData)
            : base(position, length, screen, rawAttributeData)
        {
            // EXTRA uses null terminated strings, so the position and length are adjusted to a 1 based format.
            this.mPosition++;
            // Applied only after the base constructor has stored the values: a field passed as
            // position 10, length 6 ends up at position 11 with length 5.
            this.mLength--;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Parses a raw attribute string in the native Windows format for Color, Prompt, HighIntensity, Hidden, and IsProtected
        /// attributes.  Those attributes which are not supported by the native implementation return null or the initial
        /// value specified in the protected data member accompanied by the property.
        /// Note that this method delegates the actual parsing to the specified raw attributes member which is known to be 
        /// in the native Windows format
        /// </summary>
        protected override void ParseAttributes()
        {
            // The conversion goes through the name, so ScreenType must have a name that is also an
            // EXTRACOMHostType member, or Enum.Parse throws ArgumentException.
            EXTRACOMHostType screenType = (EXTRACOMHostType)Enum.Parse(typeof(EXTRACOMHostType), mScreen.Session.ScreenType.ToString());
            switch (screenType)
            {
                case EXTRACOMHostType.TN3270m2:
                case EXTRACOMHostType.TN3270m3:
                case EXTRACOMHostType.TN3270m4:
                case EXTRACOMHostType.TN3270m5:
                    Parse3270Attributes();
                    break;
                case EXTRACOMHostType.TN5250m2:
                case EXTRACOMHostType.TN5250m5:
                    Parse5250Attributes();
                    break;
                // UNIX and any other type run no parser, leaving the attributes at their initial
                // values.
                default:
                    break;
            }
        }
        #endregion
    }
}
