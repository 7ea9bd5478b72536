using System;
namespace RaltaRix.Adapters.SAP.Controls
{
	using System;
	using System.Drawing;
	using RaltaRix.Adapters.Targets;
	using RaltaRix.TypeManagement;
	using System.ComponentModel;

	/// <summary>
	/// A .Net wrapper for a Sap visual Label.
	/// </summary>
	/// <include file="_docs.xml" path="docs/class_members/*[@name='SapLabel']/*"/>
	[ToolboxBitmap(typeof(System.Windows.Forms.Label)), DesignerCategory("Code"), ToolboxItem(false)]
	public class SapLabel : SapControl
	{
		#region SapControl overrides

		/// <summary>
		/// Gets the target type expected by this class.
		/// </summary>
		/// <returns>An Interface name, i.e., "<see cref="ILabelTarget"/>".</returns>
		protected override Type GetAllowedTargetType()
		{
			// Targets for this control are expected to implement ILabelTarget. SapLabel adds no
			// members of its own, so all its behaviour comes from SapControl.
			return typeof(ILabelTarget);
		} //GetAllowedTargetType
		
		#endregion		
	} //class SapLabel
} //namespace
