using System;
using System.Linq;
using System.Reflection;
using Torrovio.RaltaRix;

namespace RaltaRix.Automation
{
	/// <summary>
	/// Tells whether a type is a service (it carries a <see cref="ServiceAttribute"/>) and which
	/// interface the container hands it out by.
	/// </summary>
	public static class ServiceTypeHelper
	{
		/// <summary>
		/// Returns true when <paramref name="type"/> is a service; <paramref name="serviceType"/> is then
		/// the interface its first <see cref="ServiceAttribute"/> names, else null.
		/// </summary>
		public static bool IsServiceType(Type type, out Type serviceType)
		{
			serviceType = null;
			if (type == null)
			{
				return false;
			}
			ServiceAttribute attribute = type.GetCustomAttributes<ServiceAttribute>(true).FirstOrDefault();
			if (attribute == null)
			{
				return false;
			}
			serviceType = attribute.InterfaceType;
			return true;
		}
	}
}
