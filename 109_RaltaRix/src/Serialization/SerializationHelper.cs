/*
 * Static XML helpers used by the serializers. The query methods run XPath and return cloned,
 * independent navigators, or null when nothing matches. The attribute and child helpers move a
 * navigator to inspect it and then move it back to its element, so callers can keep iterating from
 * the same position. GetXmlNamespace finds a document's default namespace, and GetXPath adds the
 * "ns" prefix to each step of a path so it can be matched in that namespace. RemoveXmlNamespaces
 * strips namespaces by running an XSLT embedded in the assembly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;
using RaltaRix.Diagnostics;

namespace RaltaRix.Serialization;

public static class SerializationHelper
{
    #region Namespace Constants

    /// <summary>
    /// Callers register this prefix with the document's namespace in an XmlNamespaceManager so that
    /// paths rewritten by GetXPath resolve.
    /// </summary>
    public static string DefaultPrefix { get { return NAMESPACE_PREFIX; } }

    /// <summary>
    /// Selects each namespace declaration not already in scope on the element's parent, so
    /// inherited namespaces are left out.
    /// </summary>
    private const string NAMESPACE_PATH = "//namespace::*[not(. = ../../namespace::*)]";
    private const string NAMESPACE_PREFIX = "ns";
    private const string NAMESPACE_PREFIX_DELIMITER = "ns:";
    private const string NAMESPACE_PREFIX_DELIMITER_SEP = "/ns:";

    #endregion

    #region Search Methods

    /// <summary>
    /// Returns null, not an empty array, when nothing matches; firstMatchOnly limits the result to
    /// one element.
    /// </summary>
    private static XPathNavigator[] SelectXPathNavigators(XPathNavigator navigator, XmlNamespaceManager manager, string xpath, bool firstMatchOnly)
    {
        if (navigator == null)
        {
            throw new ArgumentNullException(nameof(navigator));
        }
        if (string.IsNullOrEmpty(xpath))
        {
            throw new ArgumentNullException(nameof(xpath));
        }

        XPathNodeIterator iterator;
        if (manager == null)
        {
            iterator = navigator.Select(xpath);
        }
        else
        {
            iterator = navigator.Select(xpath, manager);
        }

        // The first MoveNext both tests for a match and positions Current on it.
        if (iterator.MoveNext())
        {
            int resultCount;
            if (firstMatchOnly)
            {
                resultCount = 1;
            }
            else
            {
                // Count reports the total number of matches regardless of the iterator's position,
                // so the array fits every result.
                resultCount = iterator.Count;
            }
            XPathNavigator[] results = new XPathNavigator[resultCount];
            for (int i = 0; i < resultCount; i++)
            {
                //must clone here, otherwise nested XPath search will botch the results - remember that XPathNavigator is a ref type.
                results[i] = iterator.Current.Clone();
                // The last MoveNext past the end returns false without effect, so the loop does
                // not need to check it.
                iterator.MoveNext();
            }
            return results;
        }
        return null;
    }

    /// <summary>
    /// The navigator is left back on its element; duplicate attribute names would make Add throw,
    /// but well-formed XML cannot contain them.
    /// </summary>
    public static Dictionary<string, string> GetAttributes(XPathNavigator navigator)
    {
        if (navigator == null)
        {
            throw new ArgumentNullException(nameof(navigator));
        }

        Dictionary<string, string> returnObject = [];
        if (navigator.HasAttributes)
        {
            // Get attributes
            if (navigator.MoveToFirstAttribute())
            {
                returnObject.Add(navigator.Name, navigator.Value);
                while (navigator.MoveToNextAttribute())
                {
                    returnObject.Add(navigator.Name, navigator.Value);
                }
            }
            // Moving back from the attribute axis returns the navigator to the element it started
            // on.
            navigator.MoveToParent();
        }
        return returnObject;
    }

    /// <summary>
    /// Return the first navigator found at the given xpath query or null if none found.
    /// </summary>
    /// <param name="navigator"></param>
    /// <param name="xpath"></param>
    /// <returns></returns>
    public static XPathNavigator SelectSingleNavigator(this XPathNavigator navigator, string xpath)
    {
        // Reuses the general search with no namespace manager and a single result; the same shape
        // with a manager follows.
        var navigators = SelectXPathNavigators(navigator, null, xpath, true);
        if (navigators != null && navigators.Length > 0)
        {
            return navigators[0];
        }
        return null;
    }

    /// <summary>
    /// Return the first navigator found at the given xpath query or null if none found.
    /// </summary>
    /// <param name="navigator"></param>
    /// <param name="manager"></param>
    /// <param name="xpath"></param>
    /// <returns></returns>
    public static XPathNavigator SelectSingleNavigator(this XPathNavigator navigator, XmlNamespaceManager manager,  string xpath)
    {
        var navigators = SelectXPathNavigators(navigator, manager, xpath, true);
        if (navigators != null && navigators.Length > 0)
        {
            return navigators[0];
        }
        return null;
    }

    /// <summary>
    /// Return the navigators found at the given xpath query or null if none found
    /// </summary>
    /// <param name="navigator"></param>
    /// <param name="xpath"></param>
    /// <returns></returns>
    public static XPathNavigator[] SelectNavigators(this XPathNavigator navigator, string xpath)
    {
        return SelectXPathNavigators(navigator, null, xpath, false);
    }

    /// <summary>
    /// Return the navigators found at the given xpath query or null if none found
    /// </summary>
    /// <param name="navigator"></param>
    /// <param name="manager"></param>
    /// <param name="xpath"></param>
    /// <returns></returns>
    public static XPathNavigator[] SelectNavigators(XPathNavigator navigator, XmlNamespaceManager manager, string xpath)
    {
        return SelectXPathNavigators(navigator, manager, xpath, false);
    }

    /// <summary>
    /// Performs a case-sensitive search of the specified attribute name to get its value.
    ///  navigator - The navigator to search for attributes
    /// attributename - The attribute name to search for
    /// defaultvalue - A default value to return if the attribute is not found. Specify null to use the default.
    /// </summary>
    /// <param name="navigator"></param>
    /// <param name="attributeName"></param>
    /// <param name="defaultValue"></param>
    /// <returns></returns>
    public static string GetAttributeValue(this XPathNavigator navigator, string attributeName, string defaultValue = null)
    {
        // The ordinal, case-sensitive form: a "value" attribute will not match a request for
        // "Value".
        return GetAttributeValue(navigator, attributeName, false, defaultValue);
    }

    /// <summary>
    /// Performs a specified-case search of the specified attribute name to get its value.
    /// navigator - The navigator to search for attributes
    /// attributename - The attribute name to search for
    /// ignorecase - Flag indicating if the search should be case-sensitive (False) or case-insensitive (True).
    /// defaultvalue - A default value to return if the attribute is not found. Specify null to use the default.
    /// </summary>
    /// <param name="navigator"></param>
    /// <param name="attributeName"></param>
    /// <param name="ignoreCase"></param>
    /// <param name="defaultValue"></param>
    /// <returns></returns>
    public static string GetAttributeValue(this XPathNavigator navigator, string attributeName, bool ignoreCase, string defaultValue = null)
    {
        if (navigator == null)
        {
            throw new ArgumentNullException(nameof(navigator));
        }
        if (string.IsNullOrEmpty(attributeName))
        {
            throw new ArgumentNullException(nameof(attributeName));
        }

        string returnValue = null;
        if (navigator.HasAttributes)
        {
            // Get attributes
            if (navigator.MoveToFirstAttribute())
            {
                // With ignoreCase true, "value" and "Value" compare equal; on the first match the
                // loop stops.
                if (string.Compare(navigator.Name, attributeName, ignoreCase) == 0)
                {
                    returnValue = navigator.Value;
                }
                else
                {
                    while (navigator.MoveToNextAttribute())
                    {
                        if (string.Compare(navigator.Name, attributeName, ignoreCase) == 0)
                        {
                            returnValue = navigator.Value;
                            break;
                        }
                    }
                }
            }
            // The navigator ends on its element again, so element-by-element loops such as
            // ComponentInfo.Deserialize can keep using MoveToNext.
            navigator.MoveToParent();
        }
        // The default replaces only a missing attribute; an attribute present with an empty value
        // returns "".
        returnValue ??= defaultValue;

        return returnValue;
    }

    /// <summary>
    /// Determines if specified navigator has the given attribute.
    /// </summary>
    /// <param name="navigator"></param>
    /// <param name="attributeName"></param>
    /// <returns></returns>
    public static bool HasAttribute(XPathNavigator navigator, string attributeName)
    {
        if (navigator == null)
        {
            throw new ArgumentNullException(nameof(navigator));
        }
        if (string.IsNullOrEmpty(attributeName))
        {
            throw new ArgumentNullException(nameof(attributeName));
        }

        bool returnValue = false;
        if (navigator.HasAttributes)
        {
            // Get attributes
            if (navigator.MoveToFirstAttribute())
            {
                // Uses exact, case-sensitive comparison, unlike GetAttributeValue's ignoreCase
                // option.
                if (navigator.Name == attributeName)
                {
                    returnValue = true;
                }
                else
                {
                    while (navigator.MoveToNextAttribute())
                    {
                        if (navigator.Name == attributeName)
                        {
                            returnValue = true;
                            break;
                        }
                    }
                }
            }
            navigator.MoveToParent();
        }

        return returnValue;
    }

    /// <summary>
    /// Performs a specified-case check whether the navigator's first child is named the same as the nodeName
    /// </summary>
    /// <param name="navigator"></param>
    /// <param name="nodeName"></param>
    /// <returns></returns>
    public static bool HasChildNode(XPathNavigator navigator, string nodeName)
    {
        if (navigator == null)
        {
            throw new ArgumentNullException(nameof(navigator));
        }
        if (string.IsNullOrEmpty(nodeName))
        {
            throw new ArgumentNullException(nameof(nodeName));
        }

        bool returnValue = false;
        if (navigator.HasChildren)
        {
            navigator.MoveToFirstChild();
            // Only the first child is checked: for children <A/><B/>, asking for "B" returns
            // false.
            if (navigator.Name == nodeName)
            {
                returnValue = true;
            }
            navigator.MoveToParent();
        }

        return returnValue;
    }

    public static int GetChildNodesCount(XPathNavigator navigator)
    {
        if (navigator == null)
        {
            throw new ArgumentNullException(nameof(navigator));
        }

        int returnValue = 0;
        if (navigator.HasChildren)
        {
            // Counts every child node the navigator moves across, not only elements, and then
            // returns to the parent.
            navigator.MoveToFirstChild();
            do
            {
                returnValue++;
            } while (navigator.MoveToNext());
            navigator.MoveToParent();
        }

        return returnValue;
    }

    public static void AddAttribute(XmlNode node, string attributeName, string attributeValue)
    {
        if (node == null)
        {
            throw new ArgumentNullException(nameof(node));
        }
        if (string.IsNullOrEmpty(attributeName))
        {
            throw new ArgumentNullException(nameof(attributeName));
        }

        // The node must belong to a document, since the attribute is created through
        // OwnerDocument; a null value leaves the attribute empty.
        var attrib = node.OwnerDocument.CreateAttribute(attributeName);
        if (attributeValue != null)
        {
                
            attrib.Value = attributeValue;
        }
        node.Attributes.Append(attrib);
    }

    public static string GetXmlNamespace(IXPathNavigable navigable)
    {
        if (navigable == null)
        {
            throw new ArgumentNullException(nameof(navigable));
        }

        XPathNavigator navigator;
        if (navigable is XPathNavigator)
        {
            navigator = (XPathNavigator)navigable;
        }
        else
        {
            navigator = navigable.CreateNavigator();
        }
        // Returns the first new declaration with an empty local name, the unprefixed xmlns default
        // namespace; prefixed declarations are passed over, and the result is null when there is
        // none.
        var iterator = navigator.Select(NAMESPACE_PATH);
        while (iterator.MoveNext())
        {
            var current = iterator.Current;
            if (current != null && string.IsNullOrEmpty(current.LocalName))
            {
                return current.Value;
            }
        }

        return null;
    }

    public static string GetXPath(string xpath, string xmlns)
    {
        return GetXPath(xpath, xmlns, out _);
    }

    /// <summary>
    /// Example with a namespace given: "//a/b" strips two leading slashes, prefixes each step to
    /// "ns:a/ns:b", and restores them as "//ns:a/ns:b"; without a namespace the path comes back
    /// unchanged and prefix stays null.
    /// </summary>
    public static string GetXPath(string xpath, string xmlns, out string prefix)
    {
        // xpath string can't be null
        if (string.IsNullOrEmpty(xpath))
        {
            throw new ArgumentNullException(nameof(xpath));
        }

        // initially set to null
        prefix = null;

        // if xml namespace is null return as is
        if (string.IsNullOrEmpty(xmlns))
        {
            return xpath;
        }

        // now split the xpath with "/"
        int prepend = 0;

        // remove leading "//", "/"
        while (xpath.StartsWith("/", StringComparison.OrdinalIgnoreCase))
        {
            // Leading slashes are counted here and put back after prefixing, so "/" and "//"
            // anchors are kept.
            xpath = xpath.Substring(1);
            prepend++;
        }

        // An empty segment from "a//b" adds a bare "/", producing "ns:a//ns:b", so descendant
        // steps inside the path survive.
        string[] substrings = xpath.Split(new char[] { '/' });
        string s = string.Empty;
        foreach (string substring in substrings)
        {
            if (!string.IsNullOrEmpty(substring))
            {
                if (string.IsNullOrEmpty(s))
                {
                    s = s + NAMESPACE_PREFIX_DELIMITER + substring;
                }
                else
                {
                    s = s + NAMESPACE_PREFIX_DELIMITER_SEP + substring;
                }
            }
            else
            {
                s += "/";
            }
        }

        for (int i = 1; i <= prepend; i++)
        {
            s = "/" + s;
        }

        // set the new xpath
        xpath = s;

        // set the prefix name
        prefix = NAMESPACE_PREFIX;

        return xpath;
    }
    #endregion

    /// <summary>
    /// The stylesheet is an embedded resource named after this type's full name plus ".xslt".
    /// </summary>
    private static readonly string RESOURCE = typeof(SerializationHelper).FullName + ".xslt";

    /// <summary>
    /// Loaded on first use and then kept for every later call.
    /// </summary>
    private static XslCompiledTransform mTransformer = null;

    private const string RESOURCE_STREAM_ERROR = "Could not get resource stream for resource named: {0} in assembly: {1}";

    public static XPathDocument RemoveXmlNamespaces(XPathDocument document)
    {
        // return if null document
        if (document == null)
        {
            return document;
        }

        // get the xml namespace from the provided xml document
        string xmlns = GetXmlNamespace(document.CreateNavigator());
        // A null document or one without a default namespace is returned as the same instance,
        // untransformed.
        if (string.IsNullOrEmpty(xmlns))
        {
            // return document if nothing to do
            return document;
        }

        try
        {
            // if not initialized initialize the xslt
            if (mTransformer == null)
            {
                System.Reflection.Assembly thisAssembly = typeof(SerializationHelper).Assembly;
                Stream resourceStream = thisAssembly.GetManifestResourceStream(RESOURCE);
                if (resourceStream == null)
                {
                    // A missing resource is reported with its name and the assembly name before
                    // any transform runs.
                    throw new NullReferenceException(string.Format(RESOURCE_STREAM_ERROR, RESOURCE, thisAssembly.GetName().Name));
                }
                using (var reader = XmlReader.Create(resourceStream))
                {
                    mTransformer = new XslCompiledTransform();
                    mTransformer.Load(reader);
                }
            }

            // need to apply the transfrom to get the new transformed document
            using (StringWriter sw = new())
            {
                XmlWriterSettings settings = new();
                // CheckCharacters is off, so characters the writer would otherwise reject are
                // passed through to the output.
                settings.CheckCharacters = false;
                settings.OmitXmlDeclaration = true;
                XsltArgumentList xslargs = new();

                using (XmlWriter w = XmlWriter.Create(sw, settings))
                {
                    mTransformer.Transform(document, xslargs, w);
                }
                XPathDocument doc;
                using (var xmlstringreader = new StringReader(sw.ToString()))
                {
                    // The transformed text is parsed again because an XPathDocument cannot be
                    // edited in place, so callers receive a new document.
                    doc = new XPathDocument(xmlstringreader);
                }
                // now replace the document with the new document
                document = doc;
            }
            return document;
        }
        catch (Exception e)
        {
            Diagnostic.TraceError(TraceCategory.SERIALIZATION, "Error removing Xml namespaces: " + e.Message);
            Diagnostic.PublishException(e);
            // The error is traced and published first, then rethrown with its original stack.
            throw;
        }
    }
}
