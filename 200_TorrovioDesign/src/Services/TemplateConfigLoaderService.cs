/*
 * Loads two template configurations lazily through the configuration service and caches each in a
 * field, so later calls return the same object and edits made to it stay in memory. The default
 * configuration's save locations can hold placeholders, written as a word in braces, which are
 * replaced with user locations right after a successful load. If a load reports failure or throws,
 * an empty instance is used instead, and a thrown exception is logged. Only the custom
 * configuration is written back, and only after it has been loaded.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Torrovio.Design.Models;
using Torrovio.RaltaRix;
using Torrovio.Shared;

namespace Torrovio.Design.Services;

[Service(typeof(ITemplateConfigLoaderService))]
public partial class TemplateConfigLoaderService : ITemplateConfigLoaderService
{
    private readonly IConfigurationService mConfigurationService;
    private readonly ILogger mLogger;
    private readonly IConfigurationLocationService mConfigurationLocationService;

    private TemplateCustomConfig mTemplateConfig;
    private TemplateDefaultConfig mTemplateDefaultConfig;

    /// <summary>
    /// Matches a placeholder such as {Name}: one or more word characters inside braces, with the
    /// name captured in group 1.
    /// </summary>
    private static readonly Regex sConfigurationLocationRegex = new Regex(@"\{(\w+)\}");
    private static Regex mConfigurationLocationRegex() => sConfigurationLocationRegex;
    
    public TemplateConfigLoaderService(IConfigurationService configService, ILogger logger, IConfigurationLocationService configurationLocationService)
    {
        mConfigurationService = configService;
        mLogger = logger;
        mConfigurationLocationService = configurationLocationService;
    }

    public TemplateDefaultConfig GetDefaultConfig()
    {
        if (mTemplateDefaultConfig is not null)
        {
            return mTemplateDefaultConfig;
        }

        try
        {
            // Expansion runs only after a successful load, so an empty fallback is never expanded,
            // and the cached result keeps it from running twice. If expansion throws, the catch
            // below replaces the partly expanded config with an empty one.
            if (mConfigurationService.Load<TemplateDefaultConfig>(out mTemplateDefaultConfig))
            {
                //expand save locations
                ExpandDefaultPaths();
            }
            else //if not found
            {
                mTemplateDefaultConfig = new TemplateDefaultConfig();
            }
           
        }
        catch (Exception e)
        {
            mLogger.LogError<TemplateConfigLoaderService>(StudioLoggerConsts.DESIGN, e, $"Failed to load {nameof(TemplateDefaultConfig)}.");
            mTemplateDefaultConfig = new TemplateDefaultConfig();
        }
        
        return mTemplateDefaultConfig;
    }
    
    public TemplateCustomConfig GetCustomConfig()
    {
        if (mTemplateConfig is not null)
        {
            return mTemplateConfig;
        }

        try
        {
            // Load writes the field through its out parameter; on a false return the field is
            // replaced with an empty config.
            if (!mConfigurationService.Load(out mTemplateConfig))
            {
                mTemplateConfig = new TemplateCustomConfig();
            }
        }
        catch (Exception e)
        {
            mLogger.LogError<TemplateConfigLoaderService>(StudioLoggerConsts.DESIGN, e, "Failed to load TemplateConfig.");
            mTemplateConfig = new TemplateCustomConfig();
        }
        
        return mTemplateConfig;
        
    }

    /// <summary>
    /// Returns false without saving when GetCustomConfig has not run yet, because nothing is in
    /// memory to write; otherwise it returns what the configuration service's Save reports.
    /// </summary>
    public bool SaveCustomConfig()
    {
        if (mTemplateConfig is null)
        {
            return false;
        }        
        return mConfigurationService.Save(mTemplateConfig);
    }
    
    private void ExpandDefaultPaths()
    {
        //expand save locations only for default config items
        foreach (var defaultConfigItem in mTemplateDefaultConfig.Items.Values)
        {
            // For a path like {Name}\Templates, {Name} is replaced with the user location when
            // Name parses as a ConfigurationLocation, and is left as written otherwise.
            // Enum.TryParse also accepts digits, so a placeholder such as {1} parses too.
            var expandedLocations = defaultConfigItem.SaveLocations.Select(path => mConfigurationLocationRegex()
                .Replace(path, match =>
                    Enum.TryParse(match.Groups[1].Value, out ConfigurationLocation location)
                        ? mConfigurationLocationService.GetUserLocation(location)
                        : match.Value)).ToList();
            // ToList builds the new list before Clear runs, because the lazy Select reads this
            // same list and would find nothing to expand after it was cleared.
            defaultConfigItem.SaveLocations.Clear();
            defaultConfigItem.SaveLocations.AddRange(expandedLocations);
        }
    }
}
