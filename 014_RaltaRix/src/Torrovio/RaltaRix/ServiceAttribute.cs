using System;

namespace Torrovio.RaltaRix
{
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class ServiceAttribute : Attribute
	{
		public ServiceAttribute(Type interfaceType, ServiceType serviceType, SupportedContainers supportedContainers)
		{
			InterfaceType = interfaceType ?? throw new ArgumentNullException(nameof(interfaceType));
			this.ServiceType = serviceType;
			this.SupportedContainers = supportedContainers;
		}

		public ServiceAttribute(Type interfaceType, ServiceType serviceType, SupportedContainers supportedContainers, ServicePromotionMode promotionMode)
		{
			InterfaceType = interfaceType ?? throw new ArgumentNullException(nameof(interfaceType));
			this.ServiceType = serviceType;
			this.SupportedContainers = supportedContainers;
			this.PromotionMode = promotionMode;
		}

		public Type InterfaceType { get; }
		public ServiceType ServiceType { get; }
		public SupportedContainers SupportedContainers { get; }
		public ServicePromotionMode PromotionMode { get; set; }
	}
}
