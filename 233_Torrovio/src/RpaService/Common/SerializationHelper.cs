/*
 * Provides XPath helpers for selecting nodes and reading attributes, plus tools for namespaced
 * XML. GetXmlNamespace finds a document's default namespace, GetXPath rewrites a path so that each
 * step carries the "ns" prefix, and RemoveXmlNamespaces runs an embedded XSLT to produce a copy
 * without namespaces. The XSLT is compiled once and cached in a static field. The attribute and
 * child helpers move the caller's own navigator and then move it back to the parent; LoadKeyValues
 * instead leaves it on the last child.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;

namespace Torrovio.RpaService.Common
{
	public static class SerializationHelper
	{
		/// <summary>
		/// For example "Torrovio.RpaService.Common.SerializationHelper.xslt", the embedded resource
		/// name.
		/// </summary>
		private static readonly string RESOURCE = typeof(SerializationHelper).FullName + ".xslt";
		/// <summary>
		/// Compiled on first use in RemoveXmlNamespaces and reused after that; it stays null until
		/// then.
		/// </summary>
		private static XslCompiledTransform mTransformer;
		/// <summary>
		/// Selects namespace nodes whose value is not also in scope on the element's parent, that
		/// is, namespaces first declared at that element.
		/// </summary>
		private const string NAMESPACE_PATH = "//namespace::*[not(. = ../../namespace::*)]";
		private const string NAMESPACE_PREFIX = "ns";
		private const string NAMESPACE_PREFIX_DELIMITER = "ns:";
		private const string NAMESPACE_PREFIX_DELIMITER_SEP = "/ns:";
		private const string RESOURCE_STREAM_ERROR = "Could not get resource stream for resource named: {0} in assembly: {1}";

		public static string DefaultPrefix
		{
			get
			{
				return NAMESPACE_PREFIX;
			}
		}

		private static XPathNavigator[] SelectXPathNavigators(XPathNavigator navigator,
			XmlNamespaceManager manager, string xpath, bool firstMatchOnly)
		{
			if (navigator == null)
				throw new ArgumentNullException("navigator");
			if (String.IsNullOrEmpty(xpath))
				throw new ArgumentNullException("xpath");
			XPathNodeIterator iterator;
			if (manager == null)
				iterator = navigator.Select(xpath);
			else
				iterator = navigator.Select(xpath, manager);
			// With no match the result is null rather than an empty array, so every caller tests
			// for null.
			if (iterator.MoveNext())
			{
				int size;
				if (firstMatchOnly)
					size = 1;
				else
					size = iterator.Count;
				XPathNavigator[] navs = new XPathNavigator[size];
				for (int i = 0; i < size; i++)
				{
					navs[i] = iterator.Current.Clone();
					iterator.MoveNext();
				}
				return navs;
			}
			return null;
		}

		public static Dictionary<string, string> GetAttributes(XPathNavigator navigator)
		{
			if (navigator == null)
				throw new ArgumentNullException("navigator");
			Dictionary<string, string> attributes = new Dictionary<string, string>();
			if (navigator.HasAttributes)
			{
				// Keys are the qualified Name, so a prefixed attribute is stored as prefix:local.
				if (navigator.MoveToFirstAttribute())
					attributes.Add(navigator.Name, navigator.Value);
				while (navigator.MoveToNextAttribute())
					attributes.Add(navigator.Name, navigator.Value);
				// Returns the navigator to its element so the caller's position is unchanged.
				navigator.MoveToParent();
			}
			return attributes;
		}

		public static XPathNavigator SelectSingleNavigator(XPathNavigator navigator, string xpath)
		{
			XPathNavigator[] navigators = SelectXPathNavigators(navigator, null, xpath, true);
			// Since firstMatchOnly is true, at most one navigator is built, and null means no
			// match.
			if (navigators != null && navigators.Length > 0)
				return navigators[0];
			return null;
		}

		public static XPathNavigator SelectSingleNavigator(
			          XPathNavigator navigator, 
			              XmlNamespaceManager manager,
			                        string xpath)
		{
			XPathNavigator[] navigators = SelectXPathNavigators(navigator, manager, xpath, true);
			if (navigators != null && navigators.Length > 0)
				return navigators[0];
			return null;
		}

		public static XPathNavigator[] SelectNavigators(XPathNavigator navigator, string xpath)
		{
			return SelectXPathNavigators(navigator, null, xpath, false);
		}

		public static XPathNavigator[] SelectNavigators(XPathNavigator navigator,
			XmlNamespaceManager manager, string xpath)
		{
			return SelectXPathNavigators(navigator, manager, xpath, false);
		}

		public static string GetAttributeValue(XPathNavigator navigator, string attributeName, string defaultValue = null)
		{
			if (navigator == null)
				throw new ArgumentNullException("navigator");
			if (String.IsNullOrEmpty(attributeName))
				throw new ArgumentNullException("attributeName");
			// A missing attribute, or an element with no attributes, yields defaultValue; an
			// attribute that is present but empty returns the empty string, not the default.
			string value = null;
			if (navigator.HasAttributes)
			{
				// Compared by ordinal == against the qualified name, so a prefixed attribute must
				// be requested as prefix:local.
				navigator.MoveToFirstAttribute();
				if (navigator.Name == attributeName)
					value = navigator.Value;
				else
				{
					while (navigator.MoveToNextAttribute())
					{
						if (navigator.Name == attributeName)
						{
							value = navigator.Value;
							break;
						}
					}
				}
				navigator.MoveToParent();
			}
			if (value == null)
				value = defaultValue;
			return value;
		}

		public static bool HasAttribute(XPathNavigator navigator, string attributeName)
		{
			if (navigator == null)
				throw new ArgumentNullException("navigator");
			if (String.IsNullOrEmpty(attributeName))
				throw new ArgumentNullException("attributeName");
			bool hasAttribute = false;
			if (navigator.HasAttributes)
			{
				navigator.MoveToFirstAttribute();
				if (navigator.Name == attributeName)
					hasAttribute = true;
				else
				{
					while (navigator.MoveToNextAttribute())
					{
						if (navigator.Name == attributeName)
						{
							hasAttribute = true;
							break;
						}
					}
				}
				navigator.MoveToParent();
			}
			return hasAttribute;
		}

		public static bool HasChildNode(XPathNavigator navigator, string nodeName)
		{
			if (navigator == null)
				throw new ArgumentNullException("navigator");
			if (String.IsNullOrEmpty(nodeName))
				throw new ArgumentNullException("nodeName");
			bool hasChild = false;
			// Only the first child node is compared, and it may be a text node with an empty Name,
			// so a matching element further along gives false.
			if (navigator.HasChildren)
			{
				navigator.MoveToFirstChild();
				if (navigator.Name == nodeName)
					hasChild = true;
				navigator.MoveToParent();
			}
			return hasChild;
		}

		public static int GetChildNodesCount(XPathNavigator navigator)
		{
			if (navigator == null)
				throw new ArgumentNullException("navigator");
			int count = 0;
			if (navigator.HasChildren)
			{
				navigator.MoveToFirstChild();
				// Counts sibling child nodes of any kind reachable with MoveToNext, including text
				// and comment nodes, not just elements.
				do
				{
					count++;
				}
				while (navigator.MoveToNext());
				navigator.MoveToParent();
			}
			return count;
		}

		public static void AddAttribute(XmlNode node, string attributeName, string attributeValue)
		{
			if (node == null)
				throw new ArgumentNullException("node");
			if (String.IsNullOrEmpty(attributeName))
				throw new ArgumentNullException("attributeName");
			// The attribute is created through the node's owner document; a null attributeValue
			// leaves the value empty.
			XmlAttribute attribute = node.OwnerDocument.CreateAttribute(attributeName);
			if (attributeValue != null)
				attribute.Value = attributeValue;
			node.Attributes.Append(attribute);
		}

		public static string GetXmlNamespace(IXPathNavigable navigable)
		{
			if (navigable == null)
				throw new ArgumentNullException("navigable");
			XPathNavigator navigator;
			if (navigable is XPathNavigator)
				navigator = navigable as XPathNavigator;
			else
				navigator = navigable.CreateNavigator();
			// parses the document and looks for the xmlns attribute which specifies the namespace of the document
			XPathNodeIterator iterator = navigator.Select(NAMESPACE_PATH);
			while (iterator.MoveNext())
			{
				XPathNavigator node = iterator.Current;
				if (node == null)
					continue;
				// An empty LocalName marks the default xmlns declaration; prefixed declarations
				// are skipped, and null is returned when only those exist.
				if (String.IsNullOrEmpty(node.LocalName))
					return node.Value;
			}
			return null;
		}

		public static string GetXPath(string xpath, string xmlns)
		{
			string prefix;
			return GetXPath(xpath, xmlns, out prefix);
		}

		public static string GetXPath(string xpath, string xmlns, out string prefix)
		{
			if (String.IsNullOrEmpty(xpath))
				throw new ArgumentNullException("xpath");
			prefix = null;
			// Without a namespace the path comes back unchanged and prefix stays null.
			if (String.IsNullOrEmpty(xmlns))
				return xpath;
			// note: this is sort of a hack, could probably be done much better
			// remove the leading '/'s and keep count of how many there were
			int countLeading = 0;
			while (xpath.StartsWith("/", StringComparison.OrdinalIgnoreCase))
			{
				xpath = xpath.Substring(1);
				countLeading++;
			}
			// prefix all of the xml namespaces with 'ns' for XPath operations
			string[] items = xpath.Split('/');
			string newXPath = String.Empty;
			foreach (string item in items)
			{
				if (!String.IsNullOrEmpty(item))
				{
					if (String.IsNullOrEmpty(newXPath))
						newXPath += NAMESPACE_PREFIX_DELIMITER + item;
					else
						newXPath += NAMESPACE_PREFIX_DELIMITER_SEP + item;
				}
				else
					newXPath += "/";
			}
			// add the leading '/'s back to the beginning
			for (int i = 1; i <= countLeading; i++)
				newXPath = "/" + newXPath;
			xpath = newXPath;
			// For the rewritten path to match, callers must bind this prefix to the document
			// namespace in their XmlNamespaceManager.
			prefix = NAMESPACE_PREFIX;
			return xpath;
		}

		public static XPathDocument RemoveXmlNamespaces(XPathDocument document)
		{
			// A null document is returned as null, and a document with no default namespace is
			// returned as it is, without loading the transform.
			if (document == null)
				return document;
			// get the xml namespace for the document
			string xmlNamespace = GetXmlNamespace(document.CreateNavigator());
			if (String.IsNullOrEmpty(xmlNamespace))
				return document;
			try
			{
				if (mTransformer == null)
				{
					// load the transform file
					Assembly assembly = typeof(SerializationHelper).Assembly;
					Stream stream = assembly.GetManifestResourceStream(RESOURCE);
					// A missing embedded resource throws NullReferenceException naming the
					// resource and the assembly; mTransformer stays null, so the next call tries
					// the load again.
					if (stream == null)
						throw new NullReferenceException(String.Format(
							RESOURCE_STREAM_ERROR, RESOURCE, assembly.GetName().Name));
					using (XmlReader reader = XmlReader.Create(stream))
					{
						mTransformer = new XslCompiledTransform();
						mTransformer.Load(reader);
					}
				}
				// do the conversion
				using (StringWriter writer = new StringWriter())
				{
					XmlWriterSettings xmlSettings = new XmlWriterSettings();
					// Character checking is off so that characters the writer would otherwise
					// reject are written instead of throwing; the declaration is left out because
					// the output is parsed again at once.
					xmlSettings.CheckCharacters = false;
					xmlSettings.OmitXmlDeclaration = true;
					XsltArgumentList arguments = new XsltArgumentList();
					using (XmlWriter xmlWriter = XmlWriter.Create(writer, xmlSettings))
					{
						// The transformed text is parsed into a new XPathDocument, which replaces
						// the input reference that is returned.
						mTransformer.Transform(document, arguments, xmlWriter);
						using (StringReader reader = new StringReader(writer.ToString()))
							document = new XPathDocument(reader);
					}
				}
				// return the converted xml
				return document;
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		public static void LoadKeyValues(XPathNavigator navigator, string strKey, string strValue, Dictionary<string, string> dictionary)
		{
			// A null navigator or one without children adds nothing. A child is added only when it
			// has both named attributes, and dictionary.Add throws when a key is already present.
			if (navigator != null && navigator.HasChildren)
			{
				navigator.MoveToFirstChild ();
				do
				{
					string key = GetAttributeValue(navigator, strKey,null);
					string value= GetAttributeValue(navigator, strValue,null);
					if (key!= null && value != null)
					{
						dictionary.Add(key, value);
					}
				} while (navigator.MoveToNext ());
			}
		}
	}
}
