namespace RaltaRix.Adapters.FarpointOCX
{
	/// <summary>
	/// Target of a Farpoint Spread 3.0 sheet (spr32x30.ocx), made by <see cref="Farpoint30Factory"/>: the 3.0 translator
	/// answers the same virtual grid interfaces as the 2.5 one.
	/// </summary>
	[System.Drawing.ToolboxBitmap(typeof(System.Windows.Forms.DataGridView))]
	[System.ComponentModel.Designer("RaltaRix.Adapters.FarpointOCX.Design.FarpointSpread30Designer,RaltaRix.Adapters.FarpointOCX.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
	public class FarpointSpread30Target : FarpointSpread25Target
	{
	}
}
