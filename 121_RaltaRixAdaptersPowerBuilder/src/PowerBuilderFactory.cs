/*
 * Turns child windows of PowerBuilder processes into virtual control targets. CreateTarget takes
 * the default window target and asks for its virtual window type name. It maps that class name to
 * a PowerBuilder target type with GetPowerBuilderType, creates the target through the container,
 * and initializes it against the window handle and the virtual broker. The translator file to
 * inject is described once and then cached.
 */
using System;

using RaltaRix.Adapters.Targets;
using RaltaRix.Adapters.Virtual;
using RaltaRix.Adapters.Windows;

using System.Text.RegularExpressions;
using RaltaRix.Diagnostics;
using RaltaRix.Utility;
using RaltaRix.TypeManagement;

namespace RaltaRix.Adapters.PowerBuilder
{
	/// <summary>
	/// <see cref="RaltaRix.Adapters.Targets.ITargetFactory">ITargetFactory</see> that is implemented for Powerbuilder virtual controls
	/// </summary>
	[TargetFactoryAttribute("PowerBuilder Factory", "PBVM(|60|70|80|90|100|105|110|115|120|125|126|170|190)\\.dll", TextMatchMode.Regex, new string[] {"RaltaRix.Translators.PowerBuilder.x32.dll", "RaltaRix.Translators.PowerBuilder.x64.dll"})]
	public class PowerBuilderFactory : BaseVirtualTargetFactory
	{
		private const string POWERBUILDER_TRANSLATOR = "RaltaRix.Translators.PowerBuilder.dll";
		private const string POWERBUILDER_TRANSLATOR_32 = "RaltaRix.Translators.PowerBuilder.x32.dll";
		private const string POWERBUILDER_TRANSLATOR_64 = "RaltaRix.Translators.PowerBuilder.x64.dll";

		private const string DATAWINDOW_CLASS = "pbdw";		
		private const string TOOLBARFIXED_CLASS = "FNFIXEDBAR";
		private const string TABCONTROL_CLASS = "PBTabControl32_100";
		
		private static readonly Regex DataWindowClassNamePattern = new Regex("pbdw[0-9]+$");
		private static readonly Regex ToolBarFixedNamePattern = new Regex("FNFIXEDBAR[0-9]+$");

		private FileToInject[] mFilesToInject;

		#region ITargetFactory Members

		/// <summary>
		/// Creates an <see cref="ITarget"/> according to the <see cref="Type"/> binding information.
		/// </summary>
		/// <param name="targetType">Type used to create the <see cref="ITarget"/> instance.</param>
		/// <param name="defaultTarget">Default <see cref="ITarget"/> instance that would have been created were this method not implemented.</param>
		/// <returns><see cref="ITarget"/> instance or null if no target was created.</returns>
		[MemberVisibility(MemberVisibilityLevel.Family)]
		public override ITarget CreateTarget(Type targetType, ITarget defaultTarget)
		{
			ITarget target = null;

			// Only IWindow requests are handled; any other requested type yields null.
			if(targetType == typeof(IWindow) && defaultTarget is IWindow)
			{
				IWindow window = (IWindow)defaultTarget;

				// Top-level and other non-child windows are rejected before any virtual type
				// lookup is made.
				if (window.WindowType != WindowType.Child && window.WindowType != WindowType.MdiChild)
					return null;

				string virtualWindowType = GetVirtualWindowTypeName(defaultTarget as IWindow);

				// A null or empty type name leaves the target null.
				if(virtualWindowType != null && virtualWindowType != string.Empty)
				{
					// bind the virtualWindowType to the appropriate PowerBuilder target type
					
					Type virtualControlType = GetPowerBuilderType(virtualWindowType);

					if(virtualControlType == null)
						return null;
					
					Diagnostic.TraceInfo("PowerBuilder", string.Format("Window {0:X8} is a {1} control", window.Handle.ToInt32(), virtualControlType));										
					target = TargetContainer.CreateTarget(virtualControlType);

					if(target is IBrokerTarget) 
					{ 
						IBrokerTarget broker = (IBrokerTarget)target;
						// The ?. operator makes Version null when Target is not an IWindowsModule.
						broker.Version = (Target as IWindowsModule)?.FileVersion;
						broker.Factory = this;
					}

					(target as Adapters.Virtual.VirtualControlContainer).Initialize(window.Handle, VirtualBroker, InvokeManager, GenericEventsSupport.Direct);
				}
			}

			return target;
		}
		#endregion

		[MemberVisibility(MemberVisibilityLevel.Family)]
		protected override FileToInject[] VirtualTranslatorFilesToInject
		{
			get
			{
				// The array is built on first access and reused afterwards. It lists only the
				// generic translator file, with the flag set to true.
				if(mFilesToInject == null)
				{
					mFilesToInject = new FileToInject[] 
						{ 
							new FileToInject(POWERBUILDER_TRANSLATOR, true)
						};
				}
				return mFilesToInject;
			}
		}

		protected static Type GetPowerBuilderType(string className)
		{
			Type controlType = null;

			// The suffix regex is unanchored at the start and is case-sensitive. So 'pbdw126'
			// matches by regex and 'PBDW' matches by the case-insensitive equality, but 'PBDW126'
			// matches neither.
			if(DataWindowClassNamePattern.IsMatch(className) || string.Equals(className, DATAWINDOW_CLASS, StringComparison.OrdinalIgnoreCase))
			{
				return typeof(PowerBuilderDataWindow);
			}

			if(ToolBarFixedNamePattern.IsMatch(className) || string.Equals(className, TOOLBARFIXED_CLASS, StringComparison.OrdinalIgnoreCase))
			{
				return typeof(PowerBuilderToolBarTarget);
			}

			// The tab control is recognized only by its exact class name, ignoring case.
			if (string.Equals(className, TABCONTROL_CLASS, StringComparison.OrdinalIgnoreCase))
			{
				return typeof(PowerBuilderTabControlTarget);
			}

			// Any other class name returns null, which CreateTarget treats as not a PowerBuilder
			// control.
			return controlType;
		}
	}
}
