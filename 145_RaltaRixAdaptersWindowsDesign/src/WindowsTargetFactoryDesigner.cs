/*
 * Designer for WindowsTargetFactory components. It requires that component type when initialized,
 * and it refuses deletion while the factory reports IsCreated, showing a message instead of
 * passing the request to the base designer.
 */
using System;
using System.ComponentModel;
using RaltaRix.Configuration;
using RaltaRix.Adapters.Design;

namespace RaltaRix.Adapters.Windows.Design
{
	/// <summary>
	/// Provides design-time behavior for a WindowsTargetFactory.
	/// </summary>
	public class WindowsTargetFactoryDesigner : ControlDesigner
	{
		private WindowsTargetFactory mFactory;

		protected WindowsTargetFactory Factory
		{
			get { return this.mFactory; }
		}

		public override void Initialize(IComponent component)
		{
			this.mFactory = component as WindowsTargetFactory;
			if (this.mFactory == null)
				throw new NotSupportedException("Component is not an instance of WindowsTargetFactory.");

			base.Initialize(component);
		}

		public override bool InvokeDestroyControl()
		{
			// While IsCreated is true, the request returns false and the factory stays; otherwise
			// the base designer decides.
			if (this.mFactory.IsCreated)
			{
				UIService.ShowMessage("Factories cannot be deleted during interrogation. Please stop interrogation in order to delete factory.", "Cannot Delete Factory");
				return false;
			}

			return base.InvokeDestroyControl();
		}
	}
}
