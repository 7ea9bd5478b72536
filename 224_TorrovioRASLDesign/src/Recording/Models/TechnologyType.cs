/*
 * Classifies the kind of UI technology behind an element.
 */
namespace Torrovio.RASL.Design.Recording.Models;

public enum TechnologyType
{
    Windows,
    Web,
    Text
}
