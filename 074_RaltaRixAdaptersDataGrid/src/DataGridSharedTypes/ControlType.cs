namespace DataGridSharedTypes
{
	/// <summary>
	/// <see cref="ControlType"/>
	/// </summary>
	public enum ControlType
	{
		/// <summary>
		/// Unknown control type
		/// </summary>
		DGCT_Unknown,
		///<summary>
		///Column
		///</summary>
		DGCT_Column,
		///<summary>
		///Text
		///</summary>
		DGCT_Text,
		///<summary>
		///Compute
		///</summary>
		DGCT_Compute,
		///<summary>
		///Line
		///</summary>
		DGCT_Line,
		///<summary>
		///Oval
		///</summary>
		DGCT_Oval,
		///<summary>
		///Rectangle
		///</summary>
		DGCT_Rectangle,
		///<summary>
		///RoundRectangle
		///</summary>
		DGCT_RoundRectangle,
		///<summary>
		///Bitmap
		///</summary>
		DGCT_Bitmap,
		///<summary>
		///CheckBox
		///</summary>
		DGCT_CheckBox,
		///<summary>
		///GroupBox
		///</summary>
		DGCT_GroupBox,
		///<summary>
		///CommandButton
		///</summary>
		DGCT_Button,
		///<summary>
		///DropdownDataWindow
		///</summary>
		DGCT_DropDownDataWindow,
		///<summary>
		///DropdownListBox
		///</summary>
		DGCT_DropDownListBox,
		///<summary>
		///Edit
		///</summary>
		DGCT_Edit,
		///<summary>
		///RadioButtons
		///</summary>
		DGCT_RadioButtons,
		///<summary>
		///Illegal
		///</summary>
		DGCT_ILLEGAL
	}
}
