/*
 * Represents one field on a Drift COM screen. The constructor moves the span one position forward
 * and one shorter. Attribute parsing applies 3270 rules for every TN3270 model and none for UNIX.
 */
using RaltaRix.Adapters.Text.NativeClasses;

namespace RaltaRix.Adapters.Text.Host.Eltera.Drift.COM
{
    public class DriftCOMField : NativeField
    {
        public DriftCOMField(int position, int length, NativeScreen screen, object rawAttributeData)
            : base(position, length, screen, rawAttributeData)
        {
            // `FindNextField` passes offset and width plus one, so a field at offset 10 with width
            // 5 arrives as (10, 6) and ends up at position 11 with length 5.
            mPosition++;
            mLength--;
        }

        protected override void ParseAttributes()
        {
            // `Enum.Parse` uses the session's screen type name and throws `ArgumentException` if
            // that name is not a `DriftCOMHostType` member.
            DriftCOMHostType hostType = (DriftCOMHostType)
                System.Enum.Parse(typeof(DriftCOMHostType), mScreen.Session.ScreenType.ToString());

            switch (hostType)
            {
                case DriftCOMHostType.TN3270m2:
                    {
                        base.Parse3270Attributes();
                        break;
                    }
                case DriftCOMHostType.TN3270m3:
                    {
                        base.Parse3270Attributes();
                        break;
                    }
                case DriftCOMHostType.TN3270m4:
                    {
                        base.Parse3270Attributes();
                        break;
                    }
                case DriftCOMHostType.TN3270m5:
                    {
                        base.Parse3270Attributes();
                        break;
                    }
                case DriftCOMHostType.UNIX:
                    {
                        //No attribs used by the adapter in Unix. 
                        //Make this a read only unprotected field - which is default.
                        break;
                    }
            }
        }
    }
}
