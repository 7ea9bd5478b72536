/*
 * Exposes the static Highlighter's highlight and unhighlight calls through the injectable
 * IHighlighterService.
 */
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using RaltaRix.Adapters.Windows;
using Torrovio.RaltaRix;

namespace Torrovio.Applications.Design.Services
{
#pragma warning disable SA1206 // Declaration keywords should follow order
    [Service(typeof(IHighlighterService), ServiceType = ServiceType.Global, SupportedContainers = SupportedContainers.Designer | SupportedContainers.Studio)]
    #pragma warning restore SA1206 // Declaration keywords should follow order
    [ExcludeFromCodeCoverage]
    public class HighlighterService : IHighlighterService
    {
        public void Highlight(Rectangle rect)
        {
            // The rectangle is passed through as given, with no validation or coordinate
            // conversion.
            Highlighter.Highlight(rect);
        }

        public void Unhighlight()
        {
            Highlighter.Unhighlight();
        }
    }
}
