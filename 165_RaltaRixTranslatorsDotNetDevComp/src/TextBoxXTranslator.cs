using System;
using RaltaRix.Translators.DotNet.Virtual;
using Torrovio.Remoting;
using Torrovio.Interop;

namespace RaltaRix.Translators.DotNet.DevComponents
{
    using TraceLevel = Torrovio.Interop.TraceLevel;
    /// <summary>
    /// The DevComponents TextBoxX is a Windows Forms TextBox: it is translated as one, for the controls of exactly that type.
    /// </summary>
    public class TextBoxXTranslator : RaltaRix.Translators.DotNet.WindowsForms.TextBoxTranslator
    {
        private const string TRANSLATOR = "TextBoxXTranslator";
        private const string TEXTBOXX_CLASS = "DevComponents.DotNetBar.Controls.TextBoxX";

        public TextBoxXTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService) : base(virtualBroker, invokeManagementService) { }

        public override bool Supports(object o)
        {
            if (o == null || !o.GetType().ToString().Equals(TEXTBOXX_CLASS) || !base.Supports(o))
            {
                return false;
            }

            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, string.Format("{0}.Supports: {1} in {2}", TRANSLATOR, o.GetType(), o.GetType().Module.Name));
            return true;
        }
    }
}
