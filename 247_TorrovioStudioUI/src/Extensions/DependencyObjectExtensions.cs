using System.Windows;
using Torrovio.Core.UI.Utils;

namespace Torrovio.Studio.UI.Extensions
{
    public static class DependencyObjectExtensions
    {
        /// <summary>
        /// Finds the first visual descendant of the given type.
        /// </summary>
        public static T FindChildByType<T>(this DependencyObject parent) where T : DependencyObject
        {
            return parent == null ? null : UIHelper.FindVisualChild<T>(parent);
        }
    }
}
