using System;
using Torrovio.Design.Models;
using Torrovio.RaltaRix;
using Torrovio.Shared;

namespace Torrovio.Design.Services;

/// <summary>
/// Loads the common types (<see cref="CommonTypesModel"/>, the "TorrovioCommonTypes" configuration) once and keeps
/// it for the life of the service. A configuration that is missing or cannot be read gives an empty model, which
/// stays cached too.
/// </summary>
[Service(typeof(ICommonTypesLoaderService), ServiceType.Singleton, SupportedContainers.Studio)]
public class CommonTypesLoaderService : ICommonTypesLoaderService
{
    private readonly IConfigurationService mConfigurationService;
    private readonly ILogger mLogger;
    private CommonTypesModel mModel;

    public CommonTypesLoaderService(IConfigurationService configurationService, ILogger logger)
    {
        mConfigurationService = configurationService;
        mLogger = logger;
    }

    public CommonTypesModel GetModel()
    {
        if (mModel is not null)
        {
            return mModel;
        }

        try
        {
            if (!mConfigurationService.Load(out mModel) || mModel is null)
            {
                mModel = new CommonTypesModel();
            }
        }
        catch (Exception e)
        {
            mLogger.LogError<CommonTypesLoaderService>(StudioLoggerConsts.DESIGN, e, $"Failed to load {nameof(CommonTypesModel)}.");
            mModel = new CommonTypesModel();
        }

        return mModel;
    }
}
