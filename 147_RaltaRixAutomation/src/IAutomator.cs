/*
 * Contract for an automator: a design component that also provides extenders and CodeDom data,
 * owns an automation document, raises events as links are added or removed, and runs through its
 * entry point. It also holds designer settings such as grid size and style, snapping, scale and
 * name display, plus flags for unit tests, temporary automators and AI generation.
 */
using System.Collections.Generic;
using Torrovio.RaltaRix.Models;

namespace RaltaRix.Automation
{
	public interface IAutomator
		: RaltaRix.Design.IDesignComponent, 
		  System.ComponentModel.Design.IExtenderProviderService,
		  Serialization.CodeDom.ICodeDomDataProvider
	{
		event System.EventHandler<LinkEventArgs> LinkAdded;
		event System.EventHandler<LinkEventArgs> LinkRemoved;
		/// <summary>
		/// Three overloads; the widest also outputs the name of the exit point that ran and a unit
		/// test result, and takes a preferLinkExceptions flag.
		/// </summary>
		object InvokeEntryPoint(params object[] parameters);
		object InvokeEntryPoint(object[] parameters, out string exitPointExecuted);
		object InvokeEntryPoint(object[] parameters, out string exitPointExecuted, out UnitTestResult unitTestResult, bool preferLinkExceptions);
		EntryPoint GetEntryPoint();
		ICollection<ExitPoint> GetExitPoints();
		System.Reflection.MethodInfo GetEntryPointMethodInfo();
		bool HasConnectableEvent();
		void DisconnectLinks();

		bool IsUnitTest { get; }

		IAutomationDocument AutomationDocument { get; set; }
		System.Drawing.Size GridSize { get; set; }
		AutomationGridStyle GridStyle { get; set; }
		bool SnapToGrid { get; set; }
		bool SuppressErrors { get; set; }
		float DocumentScale { get; set; }
		bool ShowDesignCompNames { get; set; }
		System.ComponentModel.IContainer Container { get; }
		IParamHost GetEntryPointParamHost();

		bool IsTemporary { get; set; }
		AIGenerated AIGenerationStatus { get; set; }
	}
}
