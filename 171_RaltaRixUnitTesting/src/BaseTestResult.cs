/*
 * Holds the shared logic for test-result workers. Each one keeps a Message that can be set at
 * design time or replaced from the "Message" input during execution. It exposes that Message as an
 * editable body fitting and hides its output port outside build mode. Subclasses call the base
 * DoCustomWork first, so Message is current before they record a result.
 */
using System;
using System.Collections;
using System.ComponentModel.Design;
using System.ComponentModel;
using System.Reflection;

using RaltaRix;
using RaltaRix.Automation;
using RaltaRix.Design;

namespace RaltaRix.UnitTesting
{
	/// <summary>
	/// Base class for designing a connectable test result.
	/// </summary>
	[ToolboxItem(true)]
	[Scope(ConnectableScope.Local, true, false)]
	public abstract class BaseTestResult : ConnectableWorker, IConnectableHostMessageProvider
	{
		private string mMessage = string.Empty;

		public string Message
		{
			get { return mMessage; }
			set { mMessage = value; }
		}

		public override string InstanceName
		{
			// Every result worker reports this same fixed instance name, whatever its subclass.
			get { return "Test"; }
		}

		protected override void DoCustomWork(object instance, Hashtable inputValueHash, Hashtable outputValueHash, ExecutionEventArgs e)
		{
			// Message changes only when the input key is present, so a missing input keeps the
			// design-time value; a non-string value would fail the cast.
			if (inputValueHash.Contains("Message"))
				this.Message = (string)inputValueHash["Message"];
		}

		protected override void Initialize(IServiceProvider serviceProvider, bool initialCreate)
		{
			base.Initialize(serviceProvider, initialCreate);

			// hide output by default, unless we are in build mode...
			if (! ComponentSite.InBuildMode(this))
				this.ExecutionFitting.HideOutPort = true;
		}

		protected override void CreateDataFittings()
		{
			// variables available for input...
			PropertyInfo text = typeof(TestFailed).GetProperty("Message");
			// The fitting starts online only when a Message already exists: a saved "x" gives
			// true, while an empty string gives false.
			bool online = ! String.IsNullOrEmpty(this.mMessage);
#pragma warning disable CS0618
			EditableFitting f = new EditableFitting(this.UniqueId, text, FittingEditStyle.DefaultTextBox, text.Name, text.Name, online, (IServiceProvider)Site);
#pragma warning restore CS0618

			f.HideOutPort = true;

			// add to the body fittings collections...
			this.BodyFittings.Add(f);
		}
	}

	/// <summary>
	/// Exception for reporting test failures.
	/// </summary>
	public class TestFailedException : System.ApplicationException
	{
		public TestFailedException() : base()
		{
		}

		public TestFailedException(string message) : base(message)
		{
		}
	}
}
