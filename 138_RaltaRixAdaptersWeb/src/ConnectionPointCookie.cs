using System;
using System.Runtime.InteropServices;
using System.Collections.Specialized;
using RaltaRix;
using RaltaRix.Diagnostics;
using RaltaRix.Adapters.Web.NativeInterfaces;

namespace RaltaRix.Adapters.Web
{
	/// <summary>
	/// Wraps the underlying RCW Connection Points.
	/// </summary>
	class ConnectionPointCookie
	{
		private IConnectionPoint mConnectionPoint = null;
		private int mCookie;
		private bool mConnected = false;

		internal bool Connected
		{
			get { return mConnected; }
		}

		/// <summary>
		/// Connection Point Constructor
		/// </summary>
		/// <param name="source">Target Source.</param>
		/// <param name="sink">Sink.</param>
		/// <param name="interfaceType">Interface Type.</param>
		/// <param name="throwException">Throw Exception.</param>
		/// <param name="connected">Set to true when the sink was registered.</param>
		internal ConnectionPointCookie(object source, object sink, Type interfaceType, bool throwException, out bool connected)
		{
			connected = false;
			mConnected = false;

			try
			{
				#region Parameter Checks
				if (source == null)
					throw new ArgumentNullException("source", "Source cannot be null.");
				if (sink == null)
					throw new ArgumentNullException("sink", "Sink cannot be null.");
				if (interfaceType == null)
					throw new ArgumentNullException("interfaceType", "Event interface cannot be null.");
				#endregion

				// Check if the source supports connection points.
				IConnectionPointContainer connectionPointContainer = source as IConnectionPointContainer;
				if (connectionPointContainer == null)
				{
					throw new BaseIgnorableWebException("Source is not a valid connection point container.");
				}

				// Check if the sink implements the event interface.
				if (!interfaceType.IsInstanceOfType(sink))
				{
					throw new BaseIgnorableWebException("Sink does not implement the event interface.");
				}

				// Find the connection point for the event interface.
				try
				{
					Guid guid = interfaceType.GUID;
					if (connectionPointContainer.FindConnectionPoint(ref guid, out mConnectionPoint) != 0)
					{
						mConnectionPoint = null;
					}
				}
				catch
				{
					mConnectionPoint = null;
				}

				if (mConnectionPoint == null)
				{
					if (throwException)
						throw new BaseIgnorableWebException("Could not find connection point for the event interface.");
					else
						return;
				}


				// Register the event sink.
				if (mConnectionPoint.Advise(sink, ref mCookie) != 0)
				{
					mCookie = 0;
					mConnectionPoint = null;
					if (throwException)
						throw new BaseIgnorableWebException("Could not create connection point for the event sink.");
					else
						return;
				}

				connected = true;
				mConnected = true;
			}
			catch
			{
				Diagnostic.TraceWarning(TraceCategory.WEB, "Connection Point failures detected");
				connected = false;
				mConnected = false;
				if (mConnectionPoint != null)
					mConnectionPoint = null;
				if (throwException)
					throw;
			}
		}

		/// <summary>
		/// Disconnects from the connection point.
		/// </summary>
		internal void Disconnect()
		{
			// Unadvise from the connection point.
			if (mCookie != 0)
			{
				try
				{
					if (Marshal.IsComObject(mConnectionPoint))
					{
						mConnectionPoint.Unadvise(mCookie);
					}
				}
				catch (Exception err)
				{
					NameValueCollection spoofedExceptionData = new NameValueCollection();
					spoofedExceptionData.Add("Details", "Unable to Disconnect from IE Connection Point Cookie (this error will be ignored)");
					Diagnostic.PublishException(err, spoofedExceptionData);
				}
				mCookie = 0;
			}

			if (mConnectionPoint != null)
				mConnectionPoint = null;

		}
	}
}
