/*
 * Builds UltraGrid targets for windows whose virtual window type name is UltraGridControl, and
 * makes the translator assembly known to the adapter. CreateTarget accepts only a request for
 * IWindow whose default target is itself an IWindow; in every other case it returns null. The new
 * target is first initialized with the window handle, broker, invoke manager and standard generic
 * events support, and only then does InitializeVirtual set up its proxies. Initialize registers
 * the translator as a file reference, and VirtualTranslatorFilesToInject names the same file for
 * injection.
 */
#region usings

using System;

using RaltaRix.Diagnostics;
using RaltaRix.Adapters.Virtual;
using RaltaRix.Adapters.Windows;
using RaltaRix.TypeManagement;

#endregion // usings

namespace RaltaRix.Adapters.InfragisticsOCX;
[TargetFactory("Infragistics UltraGrid (OCX) Factory", "IGUltraGrid20.ocx",
               new string[] {"RaltaRix.Translators.Infragistics.UltraGrid.x32.dll"})]
public class UltraGridFactory : BaseVirtualTargetFactory
{
	private const string ULTRAGRID_TRANSLATOR = @"RaltaRix.Translators.Infragistics.UltraGrid.dll";	
	private const string ULTRAGRID_TRANSLATOR_32 = @"RaltaRix.Translators.Infragistics.UltraGrid.x32.dll";
		
	#region ITargetFactory
	[MemberVisibility(MemberVisibilityLevel.Standard)]
	public override ITarget CreateTarget(Type targetType, ITarget defaultTarget)
	{
		Diagnostic.TraceVerbose(TraceCategory.ADAPTERS, GetType().Name + ".CreateTarget()");
        
        if (targetType != typeof(IWindow))
			return null;

        if (!(defaultTarget is IWindow))
            return null;

		IWindow ctrolBase = (IWindow)defaultTarget;

        String windowtype = GetVirtualWindowTypeName(ctrolBase);

		// The comparison ignores case, so a type name of "ultragridcontrol" is accepted as well.
		if (!windowtype.Equals ("UltraGridControl", StringComparison.InvariantCultureIgnoreCase))
			return null;

        Diagnostic.TraceInfo(TraceCategory.ADAPTERS, string.Format("{0}.CreateTarget(), Creating DataGridTarget for {1:X8}, [{2}]",
            GetType().Name, (int)ctrolBase.Handle, windowtype));
        
		// The container creates the instance and the result is cast directly, so the container
		// must return an UltraGridTarget for this type.
		UltraGridTarget target = (UltraGridTarget)TargetContainer.CreateTarget(typeof(UltraGridTarget));
        target.Initialize(ctrolBase.Handle, VirtualBroker, InvokeManager, GenericEventsSupport.Standard);
        target.InitializeVirtual();
        return target;
	}

    #endregion // ITargetFactory
    public override void Initialize(ITarget target)
    {
        base.Initialize(target);
        Adapter.AddFileReference(PathEx.FixAssemblyName(ULTRAGRID_TRANSLATOR, false));
    }

    protected override FileToInject[] VirtualTranslatorFilesToInject
    {
        get { return new FileToInject[] { new FileToInject(ULTRAGRID_TRANSLATOR, true) }; }
    }

}
