/*
 * Turns a cast type name into a Type through the design-time type resolution service. It returns
 * null for blank names or names the service cannot resolve, and the full-name variant passes that
 * null through.
 */
namespace Torrovio.RASL.Design.Services;

using System;
using System.ComponentModel.Design;
using Torrovio.RaltaRix;

[ServiceAttribute(typeof(ICastTypeResolutionService), ServiceType.Local, SupportedContainers.Automation)]
public class CastTypeResolutionService : ICastTypeResolutionService
{
    private readonly ITypeResolutionService mTypeResolutionService;

    public CastTypeResolutionService(ITypeResolutionService typeResolutionService)
    {
        mTypeResolutionService = typeResolutionService;
    }

    public Type ResolveCastType(string castTypeName)
    {
        if (string.IsNullOrWhiteSpace(castTypeName))
        {
            return null;
        }

        return mTypeResolutionService.GetType(castTypeName);
    }

    public string ResolveCastTypeFullName(string castTypeName)
    {
        var type = ResolveCastType(castTypeName);
        return type?.FullName;
    }
}
