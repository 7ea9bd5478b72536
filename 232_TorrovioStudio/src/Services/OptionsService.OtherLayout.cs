/*
 * Lets any caller raise OptionsChanged; as a singleton, every listener subscribes to this one
 * event.
 */
using System;
using Torrovio.Core.Shared;
using Torrovio.Studio.Shared;

namespace Torrovio.Studio.Services
{
	[RegistrationAttribute(RegistrationType.Singleton)]
	public class OptionsService : IOptionsService, IOptionsEvents
	{
		public event EventHandler OptionsChanged;

		public void NotifyChanged()
		{
			this.OptionsChanged?.Invoke(this, new EventArgs());
		}
	}
}
