/*
 * Wraps a child window whose virtual window type name exactly matches MHTAB_TYPE in an
 * MhTabTarget, and returns null for any other window. The new target is first given the window
 * handle, the broker, the invoke manager and standard event support, and only then bound to its
 * tab-strip proxy by InitializeVirtual, so those two calls keep that order. Initialize also
 * registers the translator assembly as a file reference, and the same translator is listed for
 * injection with a true flag.
 */
using System;

using RaltaRix.TypeManagement;
using RaltaRix.Adapters.Virtual;
using RaltaRix.Adapters.MhTab.Targets;

namespace RaltaRix.Adapters.MhTab
{
	[TargetFactory("MhTab Factory", "mhtab.ocx", new string[] { "RaltaRix.Translators.MhTab.x32.dll" })]
	public class MhTabTargetFactory : BaseVirtualTargetFactory
	{
		[MemberVisibility(MemberVisibilityLevel.Public)]
		public override ITarget CreateTarget(Type targetType, ITarget defaultTarget)
		{
			ITarget target = null;

			Windows.IWindow window = defaultTarget as Windows.IWindow;

			if (window == null)
			{
				return null;
			}

			if (window.WindowType != Windows.WindowType.Child)
			{
				return null;
			}

			string virtualWindowTypeName = GetVirtualWindowTypeName(window);

			// string.Equals(string) is ordinal and case-sensitive, so a type name that differs
			// only in case is not matched.
			if (virtualWindowTypeName.Equals(MHTAB_TYPE))
			{
				target = TargetContainer.CreateTarget(typeof(MhTabTarget));

				MhTabTarget mhTabTarget = target as MhTabTarget;

				if (mhTabTarget != null)
				{
					mhTabTarget.Initialize(window.Handle, VirtualBroker, InvokeManager, GenericEventsSupport.Standard);
					mhTabTarget.InitializeVirtual();
				}
			}

			return target;
		}
		public override void Initialize(ITarget target)
		{
			base.Initialize(target);
			Adapter.AddFileReference(PathEx.FixAssemblyName(MHTAB_TRANSLATOR, false));
		}

		protected override FileToInject[] VirtualTranslatorFilesToInject
		{
			get
			{
				return new FileToInject[] { new FileToInject(MHTAB_TRANSLATOR, true) };
			}
		}

		const string MHTAB_TRANSLATOR = "RaltaRix.Translators.MhTab.dll";

		const string MHTAB_TRANSLATOR_32 = "RaltaRix.Translators.MhTab.x32.dll";

		const string MHTAB_TYPE = "MhTab_Control";
	}
}
