/*
 * Holds a web element's name and tag hierarchy text; a UIElement refers to it through
 * AttachedWebElement.
 */
using System.Linq;

namespace Torrovio.RASL.Design.Recording.Models;

/// <summary>
/// Class Extension that describes a web element when value returns null from a simple TreeWalker search
/// </summary>
public class WebElement
{
    public string ElementName { get; set; }
    public string ElementTagHierarchy { get; set; }
}
