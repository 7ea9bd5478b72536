/*
 * Event arguments carried across remoting: an event name, a sender, and a dictionary of argument
 * properties read and written through the indexer.
 */
using System;
using System.Collections.Generic;

namespace Torrovio.Shared.Remoting.Common
{
	public class RemoteEventArgs
	{
		private readonly Dictionary<string, Object> mEventArgProps;

		public string EventName { get; set; }
		public Object Sender { get; }

        public Object this[String propertyName]
		{
			get
			{
                // This uses the Dictionary indexer, so a missing name throws KeyNotFoundException.
                // The setter adds a new entry or overwrites an existing one.
                return mEventArgProps[propertyName];
			}
			set
			{
                mEventArgProps[propertyName] = value;
			}
		}

        public RemoteEventArgs(String eventName, Object sender, Dictionary<string, object> eventArgProps)
		{
			if (String.IsNullOrWhiteSpace(eventName))
				throw new ArgumentNullException(nameof(eventName));
			EventName = eventName;
			Sender = sender;
            // The caller's dictionary is stored by reference, so writes through the indexer are
            // visible in it.
            mEventArgProps = eventArgProps ?? throw new ArgumentNullException(nameof(eventArgProps));
		}
	}
}
