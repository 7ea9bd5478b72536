/*
 * Reads and writes the date and time of a native date-time picker in another process. It exchanges
 * a SYSTEMTIME through shared memory allocated for that process, using custom window messages.
 * Reading sends WM_OS_GETDATETIMEVALUE and rebuilds a DateTime from the reply. Setting
 * ValueAsDateTime or Text sends the value with WM_OS_SETDATETIMEVALUE.
 */
using System;
using RaltaRix.Adapters.Targets;
using RaltaRix.Diagnostics;
using RaltaRix.Interop.External.Windows;
using Torrovio.Memory;
using Torrovio.Interop;
using System.ComponentModel;

namespace RaltaRix.Adapters.Windows.Targets
{
	/// <summary>
	/// Defines high-level interaction and properties for the Libraries Date Time Picker Control.
	/// </summary>
	[System.Drawing.ToolboxBitmap(typeof(System.Windows.Forms.DateTimePicker))]
	[Designer("RaltaRix.Adapters.Windows.Design.DateTimePickerDesigner,RaltaRix.Adapters.Windows.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
	public class DateTimePicker : Control, IDateTimePickerTarget
	{
		#region Declarations
		protected static readonly object ValueChangedEvent = new object();
		#endregion

		#region Properties
		/// <summary>
		/// Value of the control as DateTime
		/// </summary>
		public DateTime ValueAsDateTime
		{
			get
			{	
				bool retVal;
				// The validity flag is dropped, so a failed read returns the current local time.
				return GetValue(out retVal);
			}
			set
			{
				SYSTEMTIME sysTime;
				sysTime = new SYSTEMTIME();
				// Every DateTime part fits in Int16, since years are at most 9999 and milliseconds
				// at most 999.
				sysTime.wYear = System.Convert.ToInt16(value.Year);
				sysTime.wMonth = System.Convert.ToInt16(value.Month);
				sysTime.wDay = System.Convert.ToInt16(value.Day);
				sysTime.wHour = System.Convert.ToInt16(value.Hour);
				sysTime.wMinute = System.Convert.ToInt16(value.Minute);
				sysTime.wSecond = System.Convert.ToInt16(value.Second);
				sysTime.wMilliseconds = System.Convert.ToInt16(value.Millisecond);

				NMDATETIMECHANGE datechange;
				datechange = new NMDATETIMECHANGE();
				datechange.nmhdr = new NMHDR();
				datechange.nmhdr.code = -759; // DTN_DATETIMECHANGE
				datechange.nmhdr.hwndFrom = Handle;

				datechange.nmhdr.idFrom = this.ControlId;
				datechange.st = sysTime;
				datechange.dwFlags = 0; // valid

				// Only the SYSTEMTIME is copied into memory allocated for the target process, and
				// its handle goes as lParam with wParam 0. FreeAllOnDispose frees that memory when
				// the using block ends, after SendMessage has returned.
				using (SharedMemory mem = new SharedMemory(sysTime, ((IProcessIdProvider)Process).Pid))
				{
					mem.FreeAllOnDispose = true;
					SendMessage(BrokersInterop.WM_OS_SETDATETIMEVALUE, 0, mem.Handle);
				}
			}
		}
		#endregion

		#region Events
		/// <summary>
		/// Add ValueChanged Event
		/// </summary>
		public event EventHandler ValueChanged
		{
			add
			{
				// Adding a handler goes through AttachWindowAndAddEventHandler; removing one only
				// removes the handler.
				AttachWindowAndAddEventHandler(ValueChangedEvent, value);
			}
			remove
			{
				RemoveEventHandler(ValueChangedEvent, value);
			}
		}
		#endregion

		#region Methods
		/// <summary>
		/// Gets the text of the control, or sets its value by parsing the text as a date.
		/// </summary>
		public override string Text
		{
			get
			{
				return base.Text;
			}
			set
			{
				// DateTime.Parse uses the current culture and throws on null or unparsable text,
				// in which case nothing is sent.
				ValueAsDateTime = System.DateTime.Parse(value);
			}
		}

		/// <summary>
		/// Value of the DateTiemPicker in a string format
		/// </summary>
		public override string Value {
			// The value is formatted with the current culture; a failed read formats the current
			// time.
			get { return ValueAsDateTime.ToString(); }
		}

		/// <summary>
		/// Gets the DateTime value of the Picker. Valid indicates if it is a valid value or not.
		/// </summary>
		public virtual DateTime GetValue(out bool valid)
		{
			// The defaults are the current local time and valid false, which is what a failed
			// request returns.
			System.DateTime retVal = System.DateTime.Now;
			valid = false;
			SYSTEMTIME st;
			st = new SYSTEMTIME();

			using(SharedMemory mem = new SharedMemory(st, ((IProcessIdProvider)Process).Pid))
			{
				mem.FreeAllOnDispose = true;
				// A zero result counts as success, and only then is the SYSTEMTIME read back and
				// converted. Fields that do not form a valid date make the DateTime constructor
				// throw ArgumentOutOfRangeException.
				if (SendMessage(BrokersInterop.WM_OS_GETDATETIMEVALUE, 0, mem.Handle) == 0)
				{
					st = (SYSTEMTIME)mem.ReadStructure(typeof(SYSTEMTIME));
					retVal = new DateTime(st.wYear, st.wMonth, st.wDay, st.wHour, st.wMinute, st.wSecond, st.wMilliseconds);
					valid = true;
				}
			}

			return retVal;
		}

		/// <summary>
		/// Raises the ValueChanged event.
		/// </summary>
		protected virtual void OnValueChanged(EventArgs args)
		{
			FireEvent(ValueChangedEvent, args);
		}

		/// <summary>
		/// Converts a native System Time Structure to a <see cref="System.DateTime"/> Object
		/// </summary>
		protected virtual DateTime ConvertSystemTimeToDateTime(SYSTEMTIME st)
		{
			// Converts field for field; invalid fields such as month 0 throw
			// ArgumentOutOfRangeException.
			DateTime dateTime = new DateTime( 
				st.wYear, 
				st.wMonth, 
				st.wDay, 
				st.wHour, 
				st.wMinute, 
				st.wSecond,
				st.wMilliseconds);

			return dateTime;
		}

		/// <summary>
		/// Converts a <see cref="System.DateTime"/> Object to native System Time Structure
		/// </summary>
		protected virtual SYSTEMTIME ConvertDateTimeToSystemTime(DateTime dt)
		{
			SYSTEMTIME sysTime = new SYSTEMTIME();
			// Uses the same field mapping as the ValueAsDateTime setter.
			sysTime.wYear = System.Convert.ToInt16(dt.Year);
			sysTime.wMonth = System.Convert.ToInt16(dt.Month);
			sysTime.wDay = System.Convert.ToInt16(dt.Day);
			sysTime.wHour = System.Convert.ToInt16(dt.Hour);
			sysTime.wMinute = System.Convert.ToInt16(dt.Minute);
			sysTime.wSecond = System.Convert.ToInt16(dt.Second);
			sysTime.wMilliseconds = System.Convert.ToInt16(dt.Millisecond);

			return sysTime;
		}
		#endregion
	}
}
