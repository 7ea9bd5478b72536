namespace RaltaRix.Adapters.FarpointOCX
{
	/// <summary>
	/// Target of a Farpoint Spread 7.0 sheet (fpspr70.ocx), made by <see cref="Farpoint70Factory"/>: the 7.0 translator
	/// answers the same virtual grid interfaces as the 8.0 one.
	/// </summary>
	[System.Drawing.ToolboxBitmap(typeof(System.Windows.Forms.DataGridView))]
	[System.ComponentModel.Designer("RaltaRix.Adapters.FarpointOCX.Design.FarpointSpread70Designer,RaltaRix.Adapters.FarpointOCX.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
	public class FarpointSpread70Target : FarpointSpread80Target
	{
	}
}
