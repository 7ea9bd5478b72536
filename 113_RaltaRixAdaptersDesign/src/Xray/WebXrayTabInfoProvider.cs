/*
 * Supplies x-ray defaults and popup text for web ghosts. The default technique is attribute
 * similarity, and attribute paths are not supported. For ghosts matched by attribute path or
 * similarity, the popup lists the TorrovioId, a control id section and the ghost's attribute
 * names. Other techniques fall back to the base provider, and the root ghost gets no popup.
 */
using System.Collections.Generic;

using Torrovio.Xray;

namespace RaltaRix.Adapters.Design.Xray
{
	public class WebXrayTabInfoProvider : DefaultXrayTabInfoProvider
	{
		public override XrayTechniqueEnum DefaultTechnique
		{
			get { return XrayTechniqueEnum.AttributeSimilarity; }
		}

		public override bool SupportsXrayAttributePath
		{
			get { return false; }
		}

		public override List<XrayTechniquePopupTextEntry> GetPopupText(Ghost ghost, bool forceAttributePath)
		{
			// Don't bother on the root ghost
			if (ghost == Ghost.RootGhost)
				return null;

			switch (ghost.XrayTechniqueUsed)
			{
				case XrayTechniqueEnum.AttributePath:
				case XrayTechniqueEnum.AttributeSimilarity:

					List<XrayTechniquePopupTextEntry> techniquePopupTextEntries = new List<XrayTechniquePopupTextEntry>();

					// TorrovioId
					techniquePopupTextEntries.Add(new XrayTechniquePopupTextEntry
					{
						Lines = new[]
						{
							$"TorrovioId: {ghost.TorrovioId}"
						}
					});

					// Unique Id
					techniquePopupTextEntries.Add(new XrayTechniquePopupTextEntry
					{
						Header = "Control Id",
						Lines = GetUniqueIdPopupLine(ghost)
					});

					if (ghost.XrayTechniqueUsed == XrayTechniqueEnum.AttributeSimilarity || ghost.XrayTechniqueUsed == XrayTechniqueEnum.AttributePath)
					{
						// List all of the attributes that were used for Similarity
						List<string> attributes = new List<string>();
						// Only the attribute names, which are the dictionary keys, are listed, in
						// enumeration order. Their values are not shown.
						foreach (KeyValuePair<string, TypeAttribute> attribute in ghost.Attributes.AttributeCollectionDictionary)
						{
							attributes.Add(attribute.Key);
						}

						techniquePopupTextEntries.Add(new XrayTechniquePopupTextEntry
						{
							Header = "Attribute Similarity",
							Lines = attributes.ToArray()
						});
					}
					return techniquePopupTextEntries;

				default:
					return base.GetPopupText(ghost, forceAttributePath);
			}
		}
	}
}
