/*
 * Cancelable event arguments that carry a data string and an optional caption. Caption stays null
 * when the one-argument constructor is used.
 */
namespace RaltaRix.Adapters.Siebel
{
	public class SiebelNavEventArgs : System.ComponentModel.CancelEventArgs
	{	
		private string mData;
		
		private string mCaption;

		public SiebelNavEventArgs(string data)
		{
			mData = data;
		}

		public SiebelNavEventArgs(string data, string caption)
		{
			mData = data;
			mCaption = caption;
		}

		public string Data
		{
			get{return mData;}
		}

		public string Caption
		{
			get{return mCaption;}
		}
	}
}
