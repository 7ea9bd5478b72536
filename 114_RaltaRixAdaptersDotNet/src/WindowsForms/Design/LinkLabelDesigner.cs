namespace RaltaRix.Adapters.DotNet.WindowsForms.Design
{
	using System;
	using RaltaRix.Adapters.Virtual.Design;

	/// <summary>
	/// Designer for Windows Forms <see cref="RaltaRix.Adapters.DotNet.WindowsForms.LinkLabel"/> targets.
	/// </summary>
	public class LinkLabelDesigner : VirtualControlDesigner
	{
		public override Type GetControlType()
		{
			return typeof(RaltaRix.Adapters.DotNet.WindowsForms.Controls.LinkLabel);
		}
	}
}
