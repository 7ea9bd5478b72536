/*
 * Looks up a matching UI element for an adapter and a window; the result may be null.
 */
namespace Torrovio.RASL.Design.Recording.Services;

using global::RaltaRix.Design;
using Torrovio.RASL.Design.Recording.Models;

public interface IElementLookupService
{
    UIElement? FindMatch(UIElement uiElement, ComponentIdentity adapterId, nint mainWindowHandle, bool isWebApplication);
}
