using System;

namespace RaltaRix.Adapters.Windows.Design
{
	/// <summary>
	/// Designer for date time picker windows.
	/// </summary>
	public class DateTimePickerDesigner : WindowDesigner
	{
		public override Type GetControlType()
		{
			return typeof(RaltaRix.Adapters.Controls.DateTimePicker);
		}
	}
}
