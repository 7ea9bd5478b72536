/*
 * Dynamic event arguments whose member reads are served by an index lookup on the remote arguments
 * object.
 */
using System.Dynamic;
using Mdct = Torrovio.Remoting.ExpressTranslators;

namespace RaltaRix.ExpressTranslators
{
	public class TranslatorEventArgs : TranslatorObject
	{
		public TranslatorEventArgs(Mdct.IExpressVirtualControl target) : base(target)
		{
		}

		public TranslatorEventArgs(Mdct.IExpressVirtualControl target, Mdct.ObjectInfo objectInfo)
			: base(target, objectInfo)
		{
		}

		public override bool TryGetMember(GetMemberBinder binder, out object result)
		{
			// args.Name reads the same as args["Name"], and success is always reported to the
			// binder.
			result = GetIndexValue(new object[] {binder.Name});
			return true;
		}

		protected override BaseTranslatorObject CreateNewObject(Mdct.ObjectInfo objectInfo)
		{
			// Objects created here are plain TranslatorObject instances, so they don't use this
			// member-as-index lookup.
			return new TranslatorObject(Target, objectInfo);
		}
	}
}
