using System;

namespace Torrovio.Studio.Shared
{
    /// <summary>
    /// How a tab of the studio is shown.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class TabDesignerAttribute : Attribute
    {
        /// <summary>
        /// Whether the tab's header is shown as a button.
        /// </summary>
        public bool TabAsButtonStyle { get; set; }
    }
}
