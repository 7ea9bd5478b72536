using System.Collections.Generic;
using System.ComponentModel;
using System.Xml;
using RaltaRix.Utils.Extensions;
using Torrovio.RaltaRix.Services;

namespace RaltaRix.Interactions.Controls
{
	/// <summary>
	/// Reads the interaction configuration (the project's interaction XML) for the interaction components.
	/// </summary>
	public static class InteractionHelper
	{
		private const string NAME_ATTRIB = "Name";

		/// <summary>
		/// Gets the interaction configuration XML through the component's site; null when it is not sited.
		/// </summary>
		public static string GetConfigurationText(IComponent component)
		{
			if (component == null || component.Site == null)
			{
				return null;
			}

			IInteractionManagerService service = component.Site.GetService<IInteractionManagerService>(true);
			return service.GetInteractionConfigurationXml();
		}

		/// <summary>
		/// Gets the names of the activities (the Name of each activitiesAlias/activityAlias node) the configuration defines.
		/// </summary>
		public static string[] GetActivityNames(IComponent component, string activitiesAlias, string activityAlias)
		{
			List<string> names = new List<string>();
			string configXml = GetConfigurationText(component);
			if (string.IsNullOrEmpty(configXml))
			{
				return names.ToArray();
			}

			XmlDocument doc = new XmlDocument();
			doc.LoadXml(configXml);
			foreach (XmlNode node in doc.SelectNodes(string.Format("//{0}/{1}", activitiesAlias, activityAlias)))
			{
				if (node.Attributes != null && node.Attributes[NAME_ATTRIB] != null)
				{
					names.Add(node.Attributes[NAME_ATTRIB].Value);
				}
			}
			return names.ToArray();
		}
	}
}
