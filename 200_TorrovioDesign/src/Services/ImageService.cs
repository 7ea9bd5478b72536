using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Reflection;
using System.Windows.Media;
using RaltaRix;
using Torrovio.Applications.Design.Services;
using Torrovio.Core.ComponentServices;
using Torrovio.RaltaRix;

namespace Torrovio.Design.Services;

/// <summary>
/// The images the studio shows for components and types (object explorer, toolbox, process and window trees): the
/// small toolbox bitmap of the component's type (<see cref="ImageHelper.GetSmallImageFromAttribute"/>), made a frozen
/// WPF image so that any thread may hand it to the UI. A type without such a bitmap, or one that cannot be
/// resolved, has no image (null).
/// </summary>
[Service(typeof(IImageService), ServiceType.Singleton, SupportedContainers.Studio | SupportedContainers.Designer)]
public class ImageService : IImageService
{
    private readonly IComponentInfoService mComponentInfoService;
    private readonly ITypeResolutionService mTypeResolutionService;
    private readonly IApplicationImageConverter mImageConverter;

    public ImageService(IComponentInfoService componentInfoService, ITypeResolutionService typeResolutionService, IApplicationImageConverter imageConverter)
    {
        mComponentInfoService = componentInfoService;
        mTypeResolutionService = typeResolutionService;
        mImageConverter = imageConverter;
    }

    public ImageSource GetComponentImage(IComponent component)
    {
        if (component == null)
        {
            throw new ArgumentNullException(nameof(component));
        }

        Type componentType = mComponentInfoService.GetComponentType(component, false);
        return componentType == null ? null : GetTypeImage(componentType);
    }

    public ImageSource GetTypeImage(Type componentType)
    {
        if (componentType == null)
        {
            throw new ArgumentNullException(nameof(componentType));
        }

        var image = ImageHelper.GetSmallImageFromAttribute(componentType);
        if (image == null)
        {
            return null;
        }

        ImageSource source = mImageConverter.Convert(image);
        if (source.CanFreeze)
        {
            source.Freeze();
        }

        return source;
    }

    /// <summary>
    /// The image of a type named in an assembly, or (no assembly) of a type named by its assembly-qualified name.
    /// </summary>
    public ImageSource GetImage(string assemblyName, string typeName)
    {
        if (string.IsNullOrWhiteSpace(typeName))
        {
            throw new ArgumentNullException(nameof(typeName));
        }

        Type type = string.IsNullOrWhiteSpace(assemblyName)
            ? mTypeResolutionService.GetType(typeName, false)
            : mTypeResolutionService.GetAssembly(new AssemblyName(assemblyName), false)?.GetType(typeName, false);
        return type == null ? null : GetTypeImage(type);
    }
}
