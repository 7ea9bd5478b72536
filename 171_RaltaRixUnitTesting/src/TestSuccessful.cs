/*
 * Reports a passing test. After the base copies any Message input, it stores a passed
 * UnitTestResult with that Message on the innermost execution args, but only when those are
 * EntryPointExecutionArgs.
 */
using RaltaRix;
using RaltaRix.Automation;
using RaltaRix.Collections;
using RaltaRix.Design;
using Torrovio.RaltaRix.Models;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;


namespace RaltaRix.UnitTesting
{
	/// <summary>
	/// Designs a connectable component that confirms the success of any preceding test.
	/// </summary>
	[ToolboxBitmap(typeof(TestSuccessful), "TestSuccessful.ico")]
	[ToolboxItemFilterAttribute("RaltaRix.Automation.Automator", ToolboxItemFilterType.Require)]
	public class TestSuccessful : BaseTestResult
	{
		public override string DisplayName
		{
			// The name is fixed. The setter forwards to the base, but nothing assigned there
			// changes what this getter returns.
			get { return "Succeeded"; }
			set { base.DisplayName = value; }
		}
		protected override void DoCustomWork(object instance, Hashtable inputValueHash, Hashtable outputValueHash, ExecutionEventArgs e)
		{
			base.DoCustomWork(instance, inputValueHash, outputValueHash, e);
			EntryPointExecutionArgs args = e.InnerMostArgs as EntryPointExecutionArgs;
			if (args != null)
				args.UnitTestResult = new UnitTestResult() { Passed = true, Message = this.Message };
		}
	}
}
