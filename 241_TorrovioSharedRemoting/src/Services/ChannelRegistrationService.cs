/*
 * Lets a channel type register its own extra services. The first ChannelRegistrationAttribute on
 * the type names a registration class, which is created through its parameterless constructor and
 * then handed the container.
 */
using Torrovio.Shared.Remoting.Channels;
using System;
using System.Linq;
using System.Reflection;

namespace Torrovio.Shared.Remoting.Services
{
	public class ChannelRegistrationService : IChannelRegistrationService
	{
		public void RegisterServices(IDIContainer container, Type channelType)
		{
			if (container is null)
			{
				throw new ArgumentNullException(nameof(container));
			}

			if (channelType == null)
			{
				throw new ArgumentNullException(nameof(channelType));
			}

			ChannelRegistrationAttribute? registrationAttribute = channelType
				.GetCustomAttributes<ChannelRegistrationAttribute>()
				.FirstOrDefault();

			// A channel without the attribute needs nothing extra, so this returns silently
			// instead of failing.
			if (registrationAttribute == null)
			{
				return;
			}

			// Activator.CreateInstance needs a public parameterless constructor, and the cast
			// throws if the named type does not implement ICustomChannelRegistration.
			var customRegistration = (ICustomChannelRegistration)Activator.CreateInstance(registrationAttribute.RegistrationServiceType);
			customRegistration.RegisterServices(container);
		}
	}
}
