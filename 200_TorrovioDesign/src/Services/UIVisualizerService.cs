using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using Torrovio.Core.Shared;
using Torrovio.Core.Shared.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;

namespace Torrovio.Design.Services;

[Service(typeof(IUIVisualizerService), ServiceType.Transient)]
public class UIVisualizerService : IUIVisualizerService
{
    private readonly IDIProvider mDIProvider;

    public UIVisualizerService(IDIProvider diProvider)
    {
        mDIProvider = diProvider;
    }
    
    /// <summary>
    /// Fallback map from a data type to a visualizer type name (of this library), resolved by
    /// name only when a visualizer is requested.
    /// </summary>
    private static readonly Dictionary<Type, string> mVisualizerTypes =
     new()
     {
         {typeof(DataTable), "Torrovio.Controls.Design.UI.Visualizers.TableVisualizer"}
     };

    /// <summary>
    /// Determines whether the specified type has a registered visualizer.
    /// </summary>
    /// <param name="type">The type to check for a visualizer.</param>
    /// <returns>true if a visualizer exists for the type; otherwise, false.</returns>
    /// <exception cref="ArgumentNullException">Thrown when type is null.</exception>
    public bool IsUIVisualizer(Type type)
    {
        if (type == null)
        {
            throw new ArgumentNullException(nameof(type));
        }

        // A registered name counts even if it later fails to resolve or create in GetUIVisualizer.
        return !string.IsNullOrEmpty(GetVisualizerTypeName(type));
    }

    /// <summary>
    /// Retrieves the registered visualizer for the type of the specified instance.
    /// </summary>
    /// <param name="instance">The instance whose type is used to find the associated visualizer.</param>
    /// <returns>An IUIVisualizer for the data in the instance, or null if the data has no registered visualizer.</returns>
    /// <exception cref="ArgumentNullException">Thrown when instance is null.</exception>
    public IUIVisualizer GetUIVisualizer(object instance)
    {
        if (instance == null)
        {
            throw new ArgumentNullException(nameof(instance));
        }

        var visualizerTypeName = GetVisualizerTypeName(instance.GetType());
        if (string.IsNullOrEmpty(visualizerTypeName))
        {
            return null;
        }

        // With throwOnError false, a name that cannot be resolved gives null here instead of a
        // TypeLoadException.
        var visualizerType = Type.GetType(visualizerTypeName, throwOnError: false);
        if (visualizerType == null)
        {
            return null;
        }

        // Needs a public parameterless constructor. A type that does not implement IUIVisualizer
        // yields null.
        if (Activator.CreateInstance(visualizerType) is not IUIVisualizer visualizer)
        {
            return null;
        }

        // Every call creates a new instance and initializes it before returning it.
        visualizer.Initialize(mDIProvider);
        return visualizer;
    }

    private string GetVisualizerTypeName(Type type)
    {
        // The attribute on the type takes priority over the map.
        var attribute = type.GetCustomAttribute<UIVisualizerAttribute>();
        var typeName = attribute?.TypeName;
        
        if (!string.IsNullOrEmpty(typeName))
        {
            return typeName;
        }

        // The map is keyed by exact type, so a class derived from DataTable does not match the
        // DataTable entry.
        if (mVisualizerTypes.TryGetValue(type, out typeName))
        {
            return typeName;
        }

        return null;
    }
}
