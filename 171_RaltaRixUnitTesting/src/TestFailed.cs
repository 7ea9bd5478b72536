/*
 * Reports a failed test. After the base copies any Message input, DoCustomWork stores a
 * non-passing UnitTestResult on the innermost execution args. That result carries the Message and
 * the known-issue flag and text. Toggling KnownIssue keeps the display name in step and raises
 * KnownIssueChanged, so listeners see the updated name.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;

using Torrovio.RaltaRix.Models;

using RaltaRix;
using RaltaRix.Design;
using RaltaRix.Automation;
using RaltaRix.Collections;

namespace RaltaRix.UnitTesting
{
	/// <summary>
	/// Designs a connectable component that will fail the test.
	/// </summary>
	[ConnectionBlock("RaltaRix.UnitTesting.Design.TestFailedBlock", "RaltaRix.UnitTesting.Design")]
	[ToolboxBitmap(typeof(TestFailed), "TestFailed.ico")]
	[ToolboxItemFilterAttribute("RaltaRix.Automation.Automator", ToolboxItemFilterType.Require)]
	public class TestFailed : BaseTestResult
	{
		// Known Issue properties
		private bool mIsKnownIssue = false;
		private string mKnownIssueMessage = null;

		public event EventHandler KnownIssueChanged;

		public TestFailed() : base()
		{
			// Starts as "Failed", which matches the KnownIssue default of false.
			mDisplayName = "Failed";
		}

		public override string DisplayName
		{
			get { return mDisplayName; }
			set { mDisplayName = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether this test failure is a known issue.
		/// </summary>
		[Category("Status")]
		[DefaultValue(false)]
		public bool KnownIssue
		{
			get { return mIsKnownIssue; }
			set
			{
				// Assigning the current value returns here, so the display name stays as it is and
				// the event does not fire.
				if (mIsKnownIssue == value)
					return;

				mIsKnownIssue = value;

				// Update display name
				if (mIsKnownIssue)
					this.DisplayName = "Failed - Known Issue";
				else
					this.DisplayName = "Failed";

				// The event is raised after DisplayName is updated, so handlers already see
				// "Failed - Known Issue" or "Failed".
				if (KnownIssueChanged != null)
					KnownIssueChanged(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Gets or sets the description of the known issue.
		/// </summary>
		[Category("Status")]
		[DefaultValue("")]
		public string KnownIssueMessage
		{
			get { return mKnownIssueMessage; }
			set { mKnownIssueMessage = value; }
		}

		protected override void DoCustomWork(object instance, Hashtable inputValueHash, Hashtable outputValueHash, ExecutionEventArgs e)
		{
			base.DoCustomWork(instance, inputValueHash, outputValueHash, e);
			// The result is written only when the innermost args are EntryPointExecutionArgs;
			// otherwise nothing is recorded.
			EntryPointExecutionArgs args = e.InnerMostArgs as EntryPointExecutionArgs;
			if (args != null)
				args.UnitTestResult = new UnitTestResult()
				{
					Passed = false,
					Message = this.Message,
					KnownIssue = mIsKnownIssue,
					KnownIssueMessage = mKnownIssueMessage
				};
		}
	}
}
