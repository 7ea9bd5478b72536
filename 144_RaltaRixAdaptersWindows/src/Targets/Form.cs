using System;
using System.ComponentModel;

using RaltaRix.Adapters.Targets;
using RaltaRix.Interop.External.Windows;

namespace RaltaRix.Adapters.Windows.Targets
{
	/// <summary>
	/// The target of a form: a top level window that also tells when it is maximized, minimized or restored.
	/// </summary>
	public class Form : FormBase, IFormTarget, ILogicalContainer
	{
		private static readonly object MaximizedEvent = new object();
		private static readonly object MinimizedEvent = new object();
		private static readonly object RestoredEvent = new object();

		public override void Maximize()
		{
			base.Maximize();
			FireEvent(MaximizedEvent, EventArgs.Empty);
		}

		public override void Minimize()
		{
			base.Minimize();
			FireEvent(MinimizedEvent, EventArgs.Empty);
		}

		public override void Restore()
		{
			base.Restore();
			FireEvent(RestoredEvent, EventArgs.Empty);
		}

		public event EventHandler Maximized
		{
			add { AddEventHandler(MaximizedEvent, value); }
			remove { RemoveEventHandler(MaximizedEvent, value); }
		}

		public event EventHandler Minimized
		{
			add { AddEventHandler(MinimizedEvent, value); }
			remove { RemoveEventHandler(MinimizedEvent, value); }
		}

		public event EventHandler Restored
		{
			add { AddEventHandler(RestoredEvent, value); }
			remove { RemoveEventHandler(RestoredEvent, value); }
		}
	}
}
