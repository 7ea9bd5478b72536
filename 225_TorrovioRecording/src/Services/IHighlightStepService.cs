/*
 * Contract for visually marking a step's control; CanHighlight lets callers check before
 * highlighting.
 */
using Torrovio.Recording.Models;

namespace Torrovio.Recording.Services
{
    public interface IHighlightStepService
    {
        bool CanHighlight(Step step);
        void Highlight(Step step);
        void RemoveHighlight(Step step);
        void FlashHighlight(Step step);
    }
}
