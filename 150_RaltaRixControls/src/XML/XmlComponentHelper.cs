/*
 * Helpers shared by the XML component classes. One part checks that a member is being used in the
 * expected document mode, either reporting the result or throwing NotSupportedException. The other
 * part wraps XmlNode objects in XmlElementComponent instances tied to a given document. For XML
 * text, the string is first parsed into a separate XmlDocument, and its root element is what gets
 * wrapped.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace RaltaRix.Controls.XML
{
    // This class contains a set of helper functions that can be used
    // by all XmlComponent classes.
    static class XmlComponentHelper
    {
        /// <summary>
        /// The {0} placeholder is filled with the calling member's name.
        /// </summary>
        private const string EXCEPTION_NOT_SUPPORTED_IN_TYPED_MODE_FMT = "{0} is not supported in strongly typed mode";

        internal static void ThrowNotSupportedException(string memberName)
        {
            throw new NotSupportedException(String.Format(EXCEPTION_NOT_SUPPORTED_IN_TYPED_MODE_FMT, memberName));
        }

        // Ensure that the expected mode is indeed the mode we are operating in.  Returns true if the
        // expected mode matches the current mode.  Returns false if the expected mode does not match the
        // current mode, and throwException is false.  Throws a NotSupportedException if the expected mode
        // does not match the current mode, and throwException is true.
        internal static bool VerifyMethodSupported(XmlDocumentMode currentMode, XmlDocumentMode requiredMode, string memberName, bool throwException)
        {
            bool retVal = true;
            // When the modes differ and throwException is true, the throw means the method never
            // returns. The false result is reached only when throwException is false.
            if (currentMode != requiredMode)
            {
                if (throwException)
                {
                    ThrowNotSupportedException(memberName);
                }
                retVal = false;
            }
            return retVal;
        }

        // Convert an XmlNodeList to a strongly typed List of XmlElementComponents.  The new XmlElementComponents
        // each contain references to the nodes in the XmlNodeList.
        internal static List<XmlElementComponent> XmlNodeListToElementList(XmlDocumentComponent document, XmlNodeList nodeList)
        {
            List<XmlElementComponent> result = new List<XmlElementComponent>();
            // Nodes are wrapped in list order with no check on node type. An empty list gives an
            // empty result.
            foreach (XmlNode node in nodeList)
            {
                XmlElementComponent element = new XmlElementComponent(document, node);
                result.Add(element);
            }
            return result;
        }

        // Convert an XmlNode to an XmlElementComponent.  The new XmlElementComponent
        // contains a reference to the node.
        internal static XmlElementComponent XmlNodeToXmlElementComponent(XmlDocumentComponent document, XmlNode node)
        {
            return new XmlElementComponent(document, node);
        }

        // Create a new XmlElementComponent that belongs to the given document.
        internal static XmlElementComponent XmlElementComponentFromXml(XmlDocumentComponent document, string xml)
        {
            return new XmlElementComponent(document, GetNodeFromXmlString(xml));
        }

        // Convert an xmlstring to an XmlNode in order to create XmlElementComponents from a string
        // instead of from an existing XmlNode.
        internal static XmlNode GetNodeFromXmlString(string xml)
        {
            XmlNode result = null;
            // The parsed root belongs to this new XmlDocument, not to the document passed to
            // XmlElementComponentFromXml.
            XmlDocument doc = new XmlDocument();
            try
            {
                doc.LoadXml(xml);
                result = doc.DocumentElement;
            }
            catch(Exception ex)
            {
                // Any exception, including malformed XML, is published here and not rethrown. The
                // method then returns null, and XmlElementComponentFromXml passes that null on to
                // the constructor.
                Diagnostics.Diagnostic.PublishException(ex, null);
            }
            return result;
        }
    }
}
