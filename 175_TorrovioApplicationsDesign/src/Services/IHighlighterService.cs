/*
 * Contract for highlighting a given rectangle and later removing that highlight.
 */
using System.Drawing;

namespace Torrovio.Applications.Design.Services;

public interface IHighlighterService
{
    void Highlight(Rectangle rect);

    void Unhighlight();
}
