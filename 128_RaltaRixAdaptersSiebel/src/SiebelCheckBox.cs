/*
 * Presents a Siebel check box as a boolean over the control's text value: reading gives true only
 * for "Y", and writing stores "Y" or "N".
 */
using System.ComponentModel;
using System.Windows.Forms;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Siebel;
using RaltaRix.TypeManagement;
using RaltaRix.Design;

namespace RaltaRix.Adapters.Siebel
{
	public class SiebelCheckBox : RaltaRix.Adapters.Siebel.SiebelControl
	{ 
		public SiebelCheckBox()
		{
		}

		[MemberVisibility(TypeManagement.MemberVisibilityLevel.InstanceSpecific)]
		[MemberAlias("Siebel.Checked")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public virtual bool Checked
		{
			get
			{
				// Empty or whitespace text reads as unchecked, and so does any value other than
				// "Y", such as "N" or "y".
				return !IsNull && Text == "Y";
			}

			set
			{
				if (value)
					Text = "Y";
				else
					Text = "N";
			}
		}
	}
}
