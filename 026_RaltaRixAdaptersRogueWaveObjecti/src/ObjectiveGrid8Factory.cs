/*
 * Wraps child windows of the grid library named in the attribute in virtual targets, recognizing
 * only the ObjectiveGrid_CONTROL type name. CreateTarget filters on window kind, takes the type
 * name from the base factory and builds and initializes an ObjectiveGridTarget. Initialize adds
 * the translator reference, and VirtualTranslatorFilesToInject names the same assembly for
 * injection.
 */
using System;
using RaltaRix.Adapters.Virtual;
using RaltaRix.Adapters.RogueWave.ObjectiveGrid.Targets;

namespace RaltaRix.Adapters.RogueWave.ObjectiveGrid
{
	/// <summary>
	/// Summary description for TargetFactory.
	/// </summary>
	[TargetFactoryAttribute("RogueWave Objective Grid 8 Factory",  "og811as.dll", 
		new string[] { "RaltaRix.Translators.RogueWave.ObjectiveGrid.x32.dll"})]
	public class ObjectiveGrid8Factory : BaseVirtualTargetFactory 
	{
		// The same translator name feeds both the file reference in Initialize and the injected
		// file list.
		private const string OBJECTIVEGRID_TRANSLATOR      = "RaltaRix.Translators.RogueWave.ObjectiveGrid.dll";
		private const string OBJECTIVEGRID_TRANSLATOR_32   = "RaltaRix.Translators.RogueWave.ObjectiveGrid.x32.dll";

		// control type constants
		private const string ObjectiveGridCtrlType   = "ObjectiveGrid_CONTROL";

		#region ITargetFactory Implementation
		/// <summary>
		/// Create a virtual target based on the the passed in default target.
		/// </summary>
		[RaltaRix.TypeManagement.MemberVisibilityAttribute(RaltaRix.TypeManagement.MemberVisibilityLevel.Global)]
		public override ITarget CreateTarget(Type targetType, ITarget defaultTarget)
		{
			ITarget ret=null;
			RaltaRix.Adapters.Windows.IWindow window = defaultTarget as RaltaRix.Adapters.Windows.IWindow;
			if (window == null) 
				return null;

			// Non-window or non-child default targets give null: this factory makes nothing for
			// them.
			if (window.WindowType != RaltaRix.Adapters.Windows.WindowType.Child)
				return null;


			string  virtualClassType = GetVirtualWindowTypeName(window);

			// try to create the target
			if (virtualClassType.Equals(ObjectiveGridCtrlType)) 
			{
				// The handle, broker and invoke manager go in through Initialize first, and only
				// then does InitializeVirtual connect the target to its remote object.
				ret = TargetContainer.CreateTarget(typeof(ObjectiveGridTarget));
				ObjectiveGridTarget vv = ret as ObjectiveGridTarget;
				if (vv != null) 
				{
					vv.Initialize(window.Handle, VirtualBroker, InvokeManager, GenericEventsSupport.Standard);
					vv.InitializeVirtual();
				}
			}
		
			// Null unless the type name matched exactly, since the comparison is ordinal and
			// case-sensitive.
			return ret;
		}

		public override void Initialize(ITarget target)
		{
			// Base setup completes before the translator reference is added.
			base.Initialize(target);
			// add a reference to the translator
			Adapter.AddFileReference(RaltaRix.PathEx.FixAssemblyName(OBJECTIVEGRID_TRANSLATOR, false));
		}

		// A fresh array is returned on each read.
		protected override FileToInject[] VirtualTranslatorFilesToInject
		{
			get 
			{
				return new FileToInject[] {
					new FileToInject(OBJECTIVEGRID_TRANSLATOR, true)
				};
			}
		}

		#endregion
	}
}
