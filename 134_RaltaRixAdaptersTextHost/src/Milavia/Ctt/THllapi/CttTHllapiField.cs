/*
 * Turns the raw attribute bytes of a CTT THLLAPI field into the base field's type, protection,
 * modified, intensity and visibility values. ParseAttributes maps the session's screen type name
 * onto CttTHllapiHostType and only knows how to decode Tandem 6530 fields. Any other type is
 * logged and left unparsed. Parse6530Attributes reads two bytes, the first for display flags and
 * the second for data type and state, and uses BitArrayToInt to pull out a group of bits.
 */
using System;
using System.Collections;
namespace RaltaRix.Adapters.Text.Host.Milavia.Ctt.THllapi
{
    public class CttTHllapiField : RaltaRix.Adapters.Text.NativeClasses.NativeField
    {
        #region Constructor

        /// <param name="position"></param>
        /// <param name="length"></param>
        /// <param name="screen"></param>
        /// <param name="rawAttributesData"></param>
        public CttTHllapiField(int position, int length, RaltaRix.Adapters.Text.NativeClasses.NativeScreen screen, object rawAttributesData)
            : base(position, length, screen, rawAttributesData)
        { }

        #endregion

        protected override void ParseAttributes()
        {
            // Enum.Parse throws an ArgumentException if the screen type name is not a
            // CttTHllapiHostType member.
            CttTHllapiHostType hostType = (CttTHllapiHostType)Enum.Parse(typeof(CttTHllapiHostType), mScreen.Session.ScreenType.ToString());

            switch (hostType)
            {
                case CttTHllapiHostType.Tandem6530:
                    this.Parse6530Attributes();
                    break;
                default:
                    // Covers CttTHllapiHostType.Other as well, so its fields keep whatever
                    // attribute values the base class gave them.
                    RaltaRix.Diagnostics.Diagnostic.TraceWarning(
                        RaltaRix.Diagnostics.TraceCategory.TEXT,
                        this.mScreen.Session.Adapter,
                        null,
                        string.Format("ParseAttributes: Unknown host type {0}", hostType)
                    );
                    break;
            }
        }

        /// <summary>
        /// Packs count bits starting at start into an int, with the first bit as the lowest. For
        /// example, a byte of 0x04 has only bit 2 set, so start 1 and count 3 give i=1, which is
        /// 0b010.
        /// </summary>
        private static int BitArrayToInt(BitArray attributes, int start, int count)
        {
            int result = 0;

            // The bound compares count with the whole array length, not with what is left after
            // start.
            for (int i = 0; i < Math.Min(attributes.Count, count); i++)
            {
                result |= attributes[i + start] ? (1 << i) : 0;
            }

            return result;
        }

        protected virtual void Parse6530Attributes()
        {
            byte[] rawAttributeData = (byte[])mRawAttributeData;

            // With fewer than two bytes, the error is traced and the method returns before any
            // field value is set.
            if (rawAttributeData == null || rawAttributeData.Length < 2)
            {
                var rawAttributeString = string.Empty;
                if (rawAttributeData == null || rawAttributeData.Length == 0)
                {
                    // Stands for both null and empty input in the trace message.
                    rawAttributeString = "(null}";
                }
                else
                {
                    rawAttributeString = rawAttributeData[0].ToString("X2");
                }

                RaltaRix.Diagnostics.Diagnostic.TraceError(
                    RaltaRix.Diagnostics.TraceCategory.TEXT,
                    this.mScreen.Session.Adapter,
                    null,
                    string.Format("Parse6530Attributes: Attribute is less than 2 bytes long (length={0}) and cannot be parsed.  Attribute value is {1}", (rawAttributeData != null) ? rawAttributeData.Length : 0, rawAttributeString)
                );
                return;
            }

            // Based on Host Developer's Reference Guide V.2 for HP NonStop Servers and
            // OSS and Pathway environments page 30

            byte rawFlags1 = rawAttributeData[0];
            byte rawFlags2 = rawAttributeData[1];

            // BitArray from a byte puts the least significant bit at index 0, which matches the
            // bit numbers in the comments below.
            BitArray flags1 = new BitArray(new byte[] { rawFlags1 });
            BitArray flags2 = new BitArray(new byte[] { rawFlags2 });

            // Flag2: 
            // BIT 0 is set if the field  attribute is modified during this session
            // BIT 1-3 == Data type of the input field
            switch (BitArrayToInt(flags2, 1, 3))
            {
                case 0b001:
                case 0b110:
                    mFieldType = RaltaRix.Adapters.Text.NativeClasses.TextFieldType.InputCharacter;
                    break;
                case 0b010:
                case 0b100:
                case 0b101:
                    mFieldType = RaltaRix.Adapters.Text.NativeClasses.TextFieldType.InputNumeric;
                    break;
                // Covers 0b000, 0b011 and 0b111.
                default:
                    mFieldType = RaltaRix.Adapters.Text.NativeClasses.TextFieldType.Protected;
                    break;
            }

            //BIT 4 Reserved
            //BIT 5 - set if the field is protected
            //BIT 6 - set if the field is auto - skip (ASK)
            //BIT 7 - set if the start of a fiedl is at the position
            mProtected = flags2[5];
            mModified = flags2[0];

            // Both display flags are inverted: a clear bit 0 means high intensity and a clear bit
            // 3 means visible.
            mHighIntensity = !flags1[0];
            mVisible = !flags1[3];
        }
    }
}
