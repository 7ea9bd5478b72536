using System.Xml;
using System.Xml.XPath;

namespace Torrovio.Diagnostics.Common.Startup.Services;

/// <summary>
/// Reads XML documents through XPath navigators: nodes, attributes and key/value settings.
/// </summary>
public class SerializationService : ISerializationService
{
    public string DefaultPrefix => "ns";

    public Dictionary<string, string>? GetAttributes(XPathNavigator? navigator)
    {
        if (navigator == null)
        {
            return null;
        }

        var attributes = new Dictionary<string, string>();
        XPathNavigator attribute = navigator.Clone();
        if (attribute.MoveToFirstAttribute())
        {
            do
            {
                attributes[attribute.Name] = attribute.Value;
            }
            while (attribute.MoveToNextAttribute());
        }

        return attributes;
    }

    public XPathNavigator? SelectSingleNavigator(XPathNavigator? navigator, string? xpath)
    {
        return navigator == null || string.IsNullOrEmpty(xpath) ? null : navigator.SelectSingleNode(xpath);
    }

    public XPathNavigator? SelectSingleNavigator(XPathNavigator? navigator, XmlNamespaceManager? manager, string? xpath)
    {
        return navigator == null || string.IsNullOrEmpty(xpath) ? null : navigator.SelectSingleNode(xpath, manager);
    }

    public XPathNavigator[] SelectNavigators(XPathNavigator? navigator, string? xpath)
    {
        return SelectNavigators(navigator, null, xpath);
    }

    public XPathNavigator[] SelectNavigators(XPathNavigator? navigator, XmlNamespaceManager? manager, string? xpath)
    {
        if (navigator == null || string.IsNullOrEmpty(xpath))
        {
            return new XPathNavigator[0];
        }

        return navigator.Select(xpath, manager).Cast<XPathNavigator>().Select(node => node.Clone()).ToArray();
    }

    public string? GetAttributeValue(XPathNavigator? navigator, string? attributeName, string? defaultValue = null)
    {
        return HasAttribute(navigator, attributeName) ? navigator.GetAttribute(attributeName, string.Empty) : defaultValue;
    }

    public bool HasAttribute(XPathNavigator? navigator, string? attributeName)
    {
        if (navigator == null || string.IsNullOrEmpty(attributeName))
        {
            return false;
        }

        XPathNavigator attribute = navigator.Clone();
        return attribute.MoveToAttribute(attributeName, string.Empty);
    }

    public bool HasChildNode(XPathNavigator navigator, string? nodeName)
    {
        return !string.IsNullOrEmpty(nodeName) && navigator.SelectChildren(nodeName, string.Empty).Count > 0;
    }

    public int GetChildNodesCount(XPathNavigator navigator)
    {
        return navigator.SelectChildren(XPathNodeType.Element).Count;
    }

    public void AddAttribute(XmlNode node, string? attributeName, string? attributeValue)
    {
        XmlAttribute attribute = node.OwnerDocument.CreateAttribute(attributeName);
        attribute.Value = attributeValue;
        node.Attributes.Append(attribute);
    }

    public string? GetXPath(string? xpath, string? xmlns)
    {
        return GetXPath(xpath, xmlns, out _);
    }

    public string? GetXPath(string? xpath, string? xmlns, out string? prefix)
    {
        prefix = null;
        if (string.IsNullOrEmpty(xpath) || string.IsNullOrEmpty(xmlns))
        {
            return xpath;
        }

        // Elements of a default namespace are found only through a prefix: give each step of the path the default one
        prefix = DefaultPrefix;
        string[] steps = xpath.Split('/');
        for (int i = 0; i < steps.Length; i++)
        {
            if (steps[i].Length > 0 && !steps[i].Contains(":") && !steps[i].StartsWith("@") && !steps[i].StartsWith(".") && steps[i] != "*")
            {
                steps[i] = prefix + ":" + steps[i];
            }
        }

        return string.Join("/", steps);
    }

    public void LoadKeyValues(XPathNavigator? navigator, string strKey, string strValue, Dictionary<string, string>? dictionary)
    {
        if (navigator == null || dictionary == null)
        {
            return;
        }

        // Each child element is a setting: its key and value are attributes of those names, else child nodes found by
        // those XPath expressions
        XPathNodeIterator children = navigator.SelectChildren(XPathNodeType.Element);
        while (children.MoveNext())
        {
            XPathNavigator child = children.Current;
            string key = HasAttribute(child, strKey) ? child.GetAttribute(strKey, string.Empty) : child.SelectSingleNode(strKey)?.Value;
            if (string.IsNullOrEmpty(key))
            {
                continue;
            }

            dictionary[key] = HasAttribute(child, strValue) ? child.GetAttribute(strValue, string.Empty) : child.SelectSingleNode(strValue)?.Value;
        }
    }
}
