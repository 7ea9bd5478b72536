/*
 * Tests whether a Type is a UI visualizer and returns the IUIVisualizer for an object.
 */
using System;

namespace Torrovio.Core.Shared.Services
{
    public interface IUIVisualizerService
    {
        bool IsUIVisualizer(Type type);

        IUIVisualizer GetUIVisualizer(object instance);
    }
}
