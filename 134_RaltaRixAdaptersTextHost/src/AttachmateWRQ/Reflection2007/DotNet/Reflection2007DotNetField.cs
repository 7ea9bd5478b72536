using Attachmate.Reflection.Emulation.IbmHosts;
using RaltaRix.Adapters.Text.NativeClasses;

namespace RaltaRix.Adapters.Text.Host.AttachmateWRQ.Reflection2007.DotNet
{
    /// <summary>
    /// A field of a Reflection 2007 screen, made from the HostField the .NET API gives. The session asks the API
    /// for the modifiable fields only, so the field is one the user may type into.
    /// </summary>
    public class Reflection2007DotNetField : NativeField
    {
        public Reflection2007DotNetField(int position, int length, NativeScreen screen, HostField rawAttributeData)
            : base(position, length, screen, rawAttributeData)
        {
        }

        protected override void ParseAttributes()
        {
            mProtected = false;
        }
    }
}
