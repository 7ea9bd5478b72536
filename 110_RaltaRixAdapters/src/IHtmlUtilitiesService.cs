/*
 * Answers two checks on a control type: legacy web control and UWA design component.
 */
using System;
namespace RaltaRix.Adapters
{
	public interface IHtmlUtilitiesService
	{
		public bool IsLegacyWebControl(Type controlType);

		public bool IsUwaDesignComponent(Type controlType);
	}
}
