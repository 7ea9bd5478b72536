using System.ComponentModel.Design;
using System.Drawing;

using RaltaRix.Adapters;

namespace RaltaRix.Adapters.Design
{
	/// <summary>
	/// This interface defines methods that must be implemented by a target designer that wants to provide
	/// support for Interrogation.
	/// </summary>
    public interface IInterrogationTargetDesigner : ITargetDesigner, IInterrogationTargetProvider
    {
        /// <summary>
        /// mode is an interrogation mode string of the same kind that GetDesignerAtPoint receives.
        /// </summary>
        void OnMouseUp(string mode);
        void OnMouseEnter(string mode);
        void OnMouseLeave(string mode);
        void FlashHighlight();
        void Highlight();
        void UnHighlight();
    }

    /// <summary>
    /// IInterrogationTargetDesigner inherits this, so every interrogation designer can also resolve
    /// a designer at a screen point.
    /// </summary>
    public interface IInterrogationTargetProvider
    {
        /// <summary>
        /// Return the interrogation target, if any that exists at the specified location
        /// for the current targeting mode.
        /// </summary>
        /// <param name="pt">Point in screen coordinates</param>
        /// <param name="mode">Interrogation mode</param>
        IInterrogationTargetDesigner GetDesignerAtPoint(Point pt, string mode);
    }
}
