/*
 * Reads the saved links of one automation back from its file on disk and turns each into a link
 * object with a from port and a to port. GetAllLinkInfoFromDisk finds the solution item, loads its
 * XML through the persistence service, and walks every child of the Links element. DeserializeLink
 * reads each element's PartID and its From and To children. Both ends go through
 * GetPortFromXmlElement to build a ConnectionPortValidator. For a DecisionEventLink element, the
 * from end is rebuilt as a DecisionConnectionPortValidator carrying the parent member name and
 * decision value. A missing item, file or Links element gives an empty list rather than an error.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.IO;
using System.Xml;
using System.Reflection;
using System.Xml.XPath;

using Northwoods.Go;

using RaltaRix;
using RaltaRix.Diagnostics;
using RaltaRix.Serialization;
using RaltaRix.Utils;
using RaltaRix.Utils.Extensions;
using RaltaRix.Design;
using RaltaRix.Solution;

namespace RaltaRix.Automation.Design.Validators
{
	/// <summary>
	/// This class provides all of the information needed to perform the connection between two components..
	/// </summary>
	[ToolboxItem(false)]
	public class AutomationLinkValidator : GoLink
	{
		/// <summary>
		/// Element and attribute names looked up in the saved link XML; XML names are
		/// case-sensitive, so these must match exactly.
		/// </summary>
		private const string FROM_NODE          = "From";
		private const string TO_NODE            = "To";
		private const string PART_ID_ATTRIB     = "PartID";
		private const string CONNECTABLE_ID_ATTRIB = "ConnectableId";
		private const string MEMBER_COMP_ID_ATTRIB = "MemberComponentId";
		private const string PORT_TYPE_ATTRIB = "PortType";
		private const string PORT_NAME_ATTRIB = "PortName";
		// Below are for decision event link deserialization
		private const string PARENT_MEMBER_ATTRIB = "ParentMemberName";
		private const string DECISION_VALUE_ATTRIB = "DecisionValue";
		private const string DECISION_LINK = "DecisionEventLink";

		/// <summary>
		/// Returns one entry per child of the first Links element in the automation's file. If the
		/// caller passed something other than a design component item, the item is looked up by
		/// automationId, within project when one is given.
		/// </summary>
		public static List<AutomationLinkValidator> GetAllLinkInfoFromDisk(IServiceProvider serviceProvider, IProject project, ISolutionItem solutionItem, ComponentIdentity automationId)
		{
			List<AutomationLinkValidator> linkResults = new List<AutomationLinkValidator>();
			linkResults.Clear();

			ISolutionService solService = serviceProvider.GetService<ISolutionService>(true);
			if(solutionItem is IDesignComponentSolutionItem)
				solutionItem = (IDesignComponentSolutionItem)solutionItem;
			else
			{
				if(project != null)
					solutionItem = (IDesignComponentSolutionItem)solService.GetItemForDesignComponentId(project, automationId);
				else
					solutionItem = (IDesignComponentSolutionItem)solService.GetItemForDesignComponentId(automationId);
			}

			if(solutionItem == null)
				return linkResults;

			IPersistenceService per = serviceProvider.GetService<IPersistenceService>(true);
			// The item must also be an IPathedSolutionItem; the direct cast throws
			// InvalidCastException otherwise.
			string fileName = ((IPathedSolutionItem)solutionItem).FileNameWithPath;
            if (!File.Exists(fileName))
            {
                return linkResults;
            }
			XmlDocument doc;
			per.ReadXmlDocumentEx(false, fileName, out doc);
			// The // path finds the first Links element at any depth, not only directly under the
			// root.
			XmlNode linksNode = doc.SelectSingleNode("//Links");
			if(linksNode == null)
				return linkResults;		// no links to load.  This can happen in an empty automation.  :)

			XPathNavigator navigator = linksNode.CreateNavigator();
			if(navigator == null || !navigator.HasChildren)
				return linkResults;
			// Each child node, in document order, is handed to DeserializeLink; MoveToNext returns
			// false after the last sibling and ends the loop.
			navigator.MoveToFirstChild();

			do
			{
				AutomationLinkValidator link = null;
				try
				{
					// A failure while reading one element is dropped so the remaining links still
					// load.
					link = DeserializeLink(navigator, serviceProvider);
				}
				catch
				{
					// OK not to be able to deserialize the link - continue;
				}
				if(link != null)
					linkResults.Add(link);
			}while(navigator.MoveToNext());

			return linkResults;
		}

		private static AutomationLinkValidator DeserializeLink(System.Xml.XPath.XPathNavigator navigator, IServiceProvider serviceProvider)
		{
			// The link is created before parsing, so an element that fails part way still returns
			// this object with whatever was set before the failure; exceptions raised while
			// parsing never leave this method.
			AutomationLinkValidator linkResult = new AutomationLinkValidator();
			try
			{
				bool decisionLink = false; 
				if(navigator.Name == DECISION_LINK)
					decisionLink = true;
					
				// PartID is required and must be a whole number XmlConvert can parse, such as
				// "12"; otherwise parsing stops here and the link keeps its default PartID and no
				// ports.
				string attStr = SerializationHelper.GetAttributeValue(navigator, PART_ID_ATTRIB, null);
				if(attStr == null)
					throw new InvalidAutomationLinkException("Could not get PartID attribute for link element");
				linkResult.PartID = XmlConvert.ToInt32(attStr);

				XPathNavigator fromNavigator = SerializationHelper.SelectSingleNavigator(navigator, FROM_NODE);
				if(fromNavigator == null)
					throw new InvalidAutomationLinkException("Tried to deserialize link but could not find From element.");
				XPathNavigator toNavigator = SerializationHelper.SelectSingleNavigator(navigator, TO_NODE);
				if(toNavigator == null)
					throw new InvalidAutomationLinkException("Tried to deserialize link but could not find To element.");

				ConnectionPortValidator fromPort;
				if(decisionLink)
					fromPort = DeserializeDecisionFromPort(fromNavigator, serviceProvider);
				else
					fromPort = DeserializeFromPort(fromNavigator, serviceProvider);

				ConnectionPortValidator toPort = DeserializeToPort(toNavigator, serviceProvider);

				// Both ports are assigned only after both are built, so a failure in either end
				// leaves both unset. A decision link whose extra attributes are missing gets a
				// null FromPort.
				linkResult.FromPort = fromPort;
				linkResult.ToPort = toPort;
			}
			catch
			{
			}

			return linkResult;
		}

		private static ConnectionPortValidator GetPortFromXmlElement(XPathNavigator navigator, bool inPort, IServiceProvider serviceProvider)
		{
			// A null element yields a null port instead of an exception.
			if(navigator == null)
				return null;

			string value = SerializationHelper.GetAttributeValue(navigator, PART_ID_ATTRIB, null);
			if(value == null)
				throw new InvalidAutomationLinkException("Error deserializing Link.  Xml does not contaid PartId attribute.");
			// The value goes through a 16-bit conversion, so PartID here must lie between -32768
			// and 32767; anything outside throws OverflowException.
			int partId = System.Convert.ToInt16(value);

			// Absent or empty optional attributes keep their defaults: empty identities, an empty
			// member name and MemberTypes.All.
			ComponentIdentity componentId = ComponentIdentity.Empty;
			value = SerializationHelper.GetAttributeValue(navigator, MEMBER_COMP_ID_ATTRIB, null);
			if(!(String.IsNullOrEmpty(value)))
				componentId = new ComponentIdentity(value);

			// This attribute may not exist.
			ComponentIdentity connectableId = ComponentIdentity.Empty;
			value = SerializationHelper.GetAttributeValue(navigator, CONNECTABLE_ID_ATTRIB, null);
			if(!(String.IsNullOrEmpty(value)))
				connectableId = new ComponentIdentity(value);

			string memberName = string.Empty;
			value = SerializationHelper.GetAttributeValue(navigator, PORT_NAME_ATTRIB, null);
			if(!(String.IsNullOrEmpty(value)))
				memberName = value;

			MemberTypes memberType = MemberTypes.All;
			// PortType is parsed ignoring case, so "property" becomes MemberTypes.Property; a name
			// that is not a MemberTypes member throws ArgumentException.
			value = SerializationHelper.GetAttributeValue(navigator, PORT_TYPE_ATTRIB, null);
			if(!(String.IsNullOrEmpty(value)))
				memberType = (MemberTypes)Enum.Parse(typeof(MemberTypes), value, true);

			// inPort decides which side of a link the port accepts: false for the From end, true
			// for the To end.
			return new ConnectionPortValidator(inPort, partId, memberName, memberType, componentId, connectableId, serviceProvider);
		}

		private static ConnectionPortValidator DeserializeFromPort(XPathNavigator fromNavigator, IServiceProvider serviceProvider)
		{
			return GetPortFromXmlElement(fromNavigator, false, serviceProvider);
		}

		private static ConnectionPortValidator DeserializeDecisionFromPort(XPathNavigator fromNavigator, IServiceProvider serviceProvider)
		{
			// The plain port is read first only to collect the shared attributes. It is then
			// replaced by a decision port built from the same values plus ParentMemberName and
			// DecisionValue. If either of those is missing, the error is traced and null is
			// returned.
			ConnectionPortValidator fromPort = GetPortFromXmlElement(fromNavigator, false, serviceProvider);

			string value = SerializationHelper.GetAttributeValue(fromNavigator, PARENT_MEMBER_ATTRIB, null);
			if(value == null)
			{
				Diagnostic.TraceError(TraceCategory.SERIALIZATION, "Could not get PartName attribute for Link Port.");
				return null;
			}
			string parentMemberName = value;
			value = SerializationHelper.GetAttributeValue(fromNavigator, DECISION_VALUE_ATTRIB, null);
			if(value == null)
			{
				Diagnostic.TraceError(TraceCategory.SERIALIZATION, "Could not get PartType attribute for Link Port.");
				return null;
			}
			string decisionValue = value;

			DecisionConnectionPortValidator the_port =
				new DecisionConnectionPortValidator(parentMemberName, decisionValue, fromPort.PartId, fromPort.MemberName, fromPort.MemberType, fromPort.MemberComponentId, fromPort.ConnectableComponentId, serviceProvider);

			return the_port;
		}

		private static ConnectionPortValidator DeserializeToPort(XPathNavigator toNavigator, IServiceProvider serviceProvider)
		{
			return GetPortFromXmlElement(toNavigator, true, serviceProvider);
		}
	}
}
