using System.Xml;

namespace RaltaRix.Design;

/// <summary>
/// Interface for the custom paste provider.
/// </summary>
public interface ICustomPaste
{
    /// <summary>
    /// Paste the component node list in the way the user desired.
    /// </summary>
    void Paste(XmlNodeList componentNodes);
}
