using System.Windows.Controls;
using System;

namespace Torrovio.Studio.Shared
{
    /// <summary>
    /// Provides the designer control of a workspace file, the content of its designer tab.
    /// </summary>
    public interface IContentProvider
    {
        /// <returns>the designer control of <paramref name="fileName"/>, or null where none can be made.</returns>
        ContentControl GetContentControl(IServiceProvider serviceProvider, string fileName);
    }
}
