/*
 * Declares image lookups returning a WPF ImageSource for a component, for a type, or for an
 * assembly name and type name pair.
 */
using System;
using System.ComponentModel;
using System.Windows.Media;

namespace Torrovio.Design.Services;

public interface IImageService
{
    ImageSource GetComponentImage(IComponent component);
    ImageSource GetTypeImage(Type componentType);
    ImageSource GetImage(string assemblyName, string typeName);
}
