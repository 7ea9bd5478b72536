/*
 * Relays events from the site's IHttpEventService to this component's own EventReceived
 * subscribers, with this listener as the sender. It hooks up only when deserialization completes,
 * and only outside design mode and build mode. If the service is missing, that hookup throws
 * ServiceNotAvailableException. Dispose releases the designer container that InitializeComponent
 * creates.
 */
#pragma warning disable CS0436
using System.ComponentModel;
using RaltaRix.Serialization;
using RaltaRix.Design;
using RaltaRix.Services;

namespace RaltaRix.Controls
{
	/// <summary>
	/// Represents a listener for HTTP events
	/// </summary>
	public class HttpEventListener : Component, IPostDeserialization
	{
		private IContainer components;

		/// <summary>
		/// Creates a new listener.
		/// </summary>
		public HttpEventListener()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Creates a new listener and adds it to the given container.
		/// </summary>
		public HttpEventListener(IContainer container)
		{
			// The component is registered with the container before InitializeComponent runs, so
			// the container holds it even though its own inner container does not exist yet.
			container.Add(this);
			InitializeComponent();
		}

		/// <summary>
		/// Fires off when an event is received at this endpoint
		/// </summary>
		public event HttpEventHandler EventReceived;

		/// <summary>
		/// Signals the object that deserialization as been completed.
		/// </summary>
		public void OnDeserializationComplete(object sender)
		{
			// sanity check
			if (Site.DesignMode) return;

			// skip while in build mode
			if (ComponentSite.InBuildMode(this)) return;

			// get the event service and hook up to it
			var httpEventService = Site.GetService(typeof(IHttpEventService)) as IHttpEventService;
			if (httpEventService == null) throw new ServiceNotAvailableException(typeof(IHttpEventService));
			// Each call attaches the handler again, and nothing in this class detaches it.
			httpEventService.OnEventReceived += httpEventService_OnEventReceived;
		}

		private void httpEventService_OnEventReceived(object sender, HttpEventArgs args)
		{
			// Only the sender changes on the way through; the same args object reaches
			// EventReceived subscribers.
			OnEventReceived(args);
		}

		/// <summary>
		/// Raises the <see cref="EventReceived"/> event path.
		/// </summary>
		protected virtual void OnEventReceived(HttpEventArgs args)
		{
			if (EventReceived != null)
				EventReceived(this, args);
		}

		/// <summary>
		/// Disposes the object
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
				if (components != null)
					components.Dispose();

			base.Dispose(disposing);
		}

		#region Component Designer generated code

		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
		}

		#endregion
	}
}
