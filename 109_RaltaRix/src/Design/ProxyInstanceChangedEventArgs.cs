/*
 * Carries the proxied object from before and after a change; TypeProxy.SetInstance raises it only
 * when the two references differ.
 */
using System;

namespace RaltaRix.Design
{
	/// <summary>
	/// Summary description for ProxyInstanceChangedEventArgs.
	/// </summary>
	public class ProxyInstanceChangedEventArgs : EventArgs
	{
		public ProxyInstanceChangedEventArgs(object oldInstance, object newInstance) 
		{
			OldInstance = oldInstance;
			NewInstance = newInstance;
		}

		public object OldInstance { get; private set; }

		public object NewInstance { get; private set; }
	}
}
