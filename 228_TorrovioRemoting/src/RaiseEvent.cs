/*
 * Holds one event to be raised: its id, target IpcUri, event name and argument array, plus the
 * argument conversion type, which starts as Variant. Arguments are placed by index into an array
 * that SetInArgCount must size first.
 */
using Torrovio.Remoting.InvokeStructs;

namespace Torrovio.Remoting
{
	//-----------------------------------------------------------------------
	public class RaiseEvent : IRaiseEvent
	{
		private uint mId;
		private IpcUri mUri;
		private object[] mInArgs;
		private string mEventName;
		private ConvertArgsType mConvertArgsType;

		//-------------------------------------------------------------------
		public RaiseEvent(uint id, IpcUri uri, string eventName)
		{
			mId = id;
			mUri = uri;
			mEventName = eventName;
			mInArgs = null;
			mConvertArgsType = ConvertArgsType.Variant;
		}
		//----------------------------------------------------------------------
		public void SetInArgCount(int count)
		{
			// Calling this again replaces the array and drops any arguments already added.
			mInArgs = new object[count];
		}
		//----------------------------------------------------------------------
		public void AddInArg(object arg, int index)
		{
			// Slots never filled stay null, and a negative index is rejected by the array access
			// itself with IndexOutOfRangeException. For a count of 3, indexes 0 to 2 are accepted
			// and 3 throws.
			if(mInArgs == null)
			{
				throw new System.InvalidOperationException("InArg count has not been set with method SetInArgCount");
			}
			if(index >= mInArgs.Length)				
			{
				throw new System.IndexOutOfRangeException("Attempting to add more args than were allocated");
			}

			mInArgs[index] = arg;
		}
		//----------------------------------------------------------------------
		public uint Id
		{
			get
			{
				return mId;
			}
		}
		//----------------------------------------------------------------------
		public IpcUri Uri
		{
			get
			{
				return mUri;
			}
		}
		//----------------------------------------------------------------------
		public object[] InArgs
		{
			get
			{
				return mInArgs;
			}
			set
			{
				mInArgs = value;
			}
		}
		//----------------------------------------------------------------------
		public string EventName
		{
			get
			{
				return mEventName;
			}
		}
		//----------------------------------------------------------------------
		public ConvertArgsType ConvertArgsType
		{
			get
			{
				return mConvertArgsType;
			}
			set
			{
				mConvertArgsType = value;
			}
		}
	}
}
