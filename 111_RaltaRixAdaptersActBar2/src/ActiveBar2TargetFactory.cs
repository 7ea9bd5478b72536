using System;
using System.ComponentModel.Design;

using RaltaRix.Adapters;
using RaltaRix.Adapters.Virtual;
using RaltaRix.Diagnostics;
using RaltaRix.Adapters.Windows;
using RaltaRix.Adapters.Targets;
using RaltaRix.TypeManagement;

namespace RaltaRix.Adapters.ActBar2
{
	/// <summary>
	/// Target factory for the ActiveBar2 toolbar control.
	/// Creates an ActBar2Target for windows whose native type is the ActiveBar2 toolbar class.
	/// </summary>
	/// 
	[TargetFactoryAttribute("ActiveBar2 Toolbar control Factory", "ActBar2.ocx", new string[]{"RaltaRix.Translators.ActBar2.x32.dll"})]
	public class ActiveBar2TargetFactory : BaseVirtualTargetFactory
	{
		const string ACTBAR2_TRANSLATOR = "RaltaRix.Translators.ActBar2.dll";
		const string ACTBAR2_TRANSLATOR_32 = "RaltaRix.Translators.ActBar2.x32.dll";

		[MemberVisibility(MemberVisibilityLevel.Advanced)]
		public override ITarget CreateTarget(Type targetType, ITarget defaultTarget)
		{
			Diagnostic.TraceVerbose( TraceCategory.ADAPTERS, GetType().Name + ".CreateTarget()");
			if (targetType != typeof(IWindow))
				return null;

			if (!(defaultTarget is IWindow))
				return null;

			IWindow objWindow = (IWindow) defaultTarget;

			// check the Virtual window type
			string objVirtualWindowType = GetVirtualWindowTypeName( objWindow ); // in  Virtual\BaseVirtualTargetFactory

			if( !objWindow.NativeTypeName.Equals("ABSDynaBarCls", StringComparison.InvariantCultureIgnoreCase))
				return null;

			Diagnostic.TraceInfo(TraceCategory.ADAPTERS, $"{GetType().Name}.CreateTarget(), Creating ActiveBar2Target for {objWindow.Handle:X8}, [{objWindow.RealWindowClassName}]");

			ActBar2Target virtualTarget = (ActBar2Target) TargetContainer.CreateTarget(typeof(ActBar2Target));

			// in virtual\VirtualControlContainer - Initializes the target with the virtual object container
			virtualTarget.Initialize( objWindow.Handle, VirtualBroker, InvokeManager, GenericEventsSupport.Standard);

			virtualTarget.InitializeVirtual();

			return virtualTarget;
		}

		public override void Initialize(ITarget target)
		{
			base.Initialize(target);
			Adapter.AddFileReference( PathEx.FixAssemblyName( ACTBAR2_TRANSLATOR, false));
		}

		// <summary>
		// Gets the translator dll that will run in the process space
		// when a control using this adapter is recognized.
		// </summary>

		protected override FileToInject[] VirtualTranslatorFilesToInject
		{
			get {  return new FileToInject[] {new FileToInject( ACTBAR2_TRANSLATOR, true )}; }
		}
	}
}
