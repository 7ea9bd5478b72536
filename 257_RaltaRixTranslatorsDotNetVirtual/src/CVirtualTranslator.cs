/*
 * Implements ITranslatorTypes with the same four query members as CVirtualControlTranslator and
 * carries a ClassName string that callers can set and read. An instance keeps no reference to the
 * broker or invoke service passed to its constructor.
 */
using System;
using Torrovio.Remoting;
using Torrovio.Interop;

namespace RaltaRix.Translators.DotNet.Virtual
{
    public class CVirtualTranslator : ITranslatorTypes
    {
        public string ClassName { get; set; }

        public CVirtualTranslator(CVirtualBroker virtualBroker,
                      IInvokeManagementService invokeManagementService)
        {

        }

        public virtual bool Supports(object o)
        {
            throw new NotImplementedException();
        }

        public virtual CVirtualControlTranslator GetTranslator(object o)
        {
            throw new NotImplementedException();
        }

        public virtual string VirtualInterfaceTypeName(object o)
        {
            throw new NotImplementedException();
        }

        public virtual string TargetTypeName(object o)
        {
            throw new NotImplementedException();
        }
    }
}
