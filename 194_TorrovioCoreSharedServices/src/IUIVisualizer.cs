/*
 * Declares a visualizer that is given an IDIProvider through Initialize and yields a caption and a
 * WPF ContentControl for an object.
 */
using System.Windows.Controls;
using Torrovio.Shared;

namespace Torrovio.Core.Shared.Services
{
    public interface IUIVisualizer
    {
        void Initialize(IDIProvider diProvider);

        string GetCaption(object instance);

        ContentControl GetControl(object instance);
    }
}
