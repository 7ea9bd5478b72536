/*
 * Records, for each id, the highest version already processed, and uses that record to decide
 * whether a newer version still needs processing. The record lives in the project setting named by
 * SETTING_NAME as a list of entries, and ids are matched ignoring case. ShouldProcess only reads
 * that setting. MarkAsProcessed creates the setting if it is absent, then adds a new entry or
 * raises an existing one, and writes the whole settings object back. SaveSettings is separate: it
 * calls Save on the workspace settings service, and neither of the other two methods makes that
 * call.
 */
namespace Torrovio.ExpressTranslators.Design;

using System;
using System.Linq;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Settings;
using Torrovio.Studio.Exports;

[Service(typeof(global::RaltaRix.ExpressTranslators.Design.Services.IExpressTranslatorUpdateStatusService))]
public class ExpressTranslatorUpdateStatusService : global::RaltaRix.ExpressTranslators.Design.Services.IExpressTranslatorUpdateStatusService
{
    /// <summary>
    /// Key shared by ShouldProcess and MarkAsProcessed; both must use the same name or the recorded
    /// versions would never be found.
    /// </summary>
    private const string SETTING_NAME = "UIConnectors";

    private readonly IProjectSettingsService mProjectSettingsService;
    private readonly IWorkspaceSettingsService mWorkspaceSettingsService;

    public ExpressTranslatorUpdateStatusService(IProjectSettingsService projectSettingsService, IWorkspaceSettingsService workspaceSettingsService)
    {
        this.mProjectSettingsService = projectSettingsService;
        this.mWorkspaceSettingsService = workspaceSettingsService;
    }

    public bool ShouldProcess(string id, string versionString)
    {
        if (string.IsNullOrEmpty(id))
        {
            throw new ArgumentNullException("id");
        }
        if (string.IsNullOrEmpty(versionString))
        {
            throw new ArgumentNullException("versionString");
        }

        // Version.TryParse needs at least major and minor parts, so "2" is rejected here with an
        // ArgumentException while "2.1" parses.
        if (!Version.TryParse(versionString, out Version version))
        {
            throw new ArgumentException($"Invalid version: '{versionString}'", "versionString");
        }

        // A missing setting, a null value, no entry for the id and an entry with no recorded
        // version all mean nothing has been processed yet, so each returns true.
        if (!mProjectSettingsService.HasSetting(SETTING_NAME))
        {
            return true;
        }

        ExpressTranslatorSettings settings = mProjectSettingsService.GetSettingValue<ExpressTranslatorSettings>(SETTING_NAME);
        if (settings == null)
        {
            return true;
        }

        ExpressTranslatorSettingsEntry entry = this.GetMatchingEntry(settings, id);
        if (entry == null)
        {
            return true;
        }

        if (entry.LatestVersionProcessed == null)
        {
            return true;
        }

        // Parts compare numerically, not as text: with 1.2 recorded, "1.10" gives true, while
        // "1.2" or "1.1" give false.
        bool result = entry.LatestVersionProcessed < version;
        return result;
    }

    public void MarkAsProcessed(string id, string versionString)
    {
        if (string.IsNullOrEmpty(id))
        {
            throw new ArgumentNullException("id");
        }
        if (string.IsNullOrEmpty(versionString))
        {
            throw new ArgumentNullException("versionString");
        }

        if (!Version.TryParse(versionString, out Version version))
        {
            throw new ArgumentException($"Invalid version: '{versionString}'", "versionString");
        }

        if (!mProjectSettingsService.HasSetting(SETTING_NAME))
        {
            // Creates an empty settings object first so that the read below has something to add
            // the new entry to.
            mProjectSettingsService.InitializeSetting<ExpressTranslatorSettings>(SETTING_NAME, new ExpressTranslatorSettings());
        }

        ExpressTranslatorSettings settings = mProjectSettingsService.GetSettingValue<ExpressTranslatorSettings>(SETTING_NAME);

        ExpressTranslatorSettingsEntry entry = GetMatchingEntry(settings, id);
        if (entry != null)
        {
            // The recorded version only ever rises; an equal or older version changes nothing and
            // skips the write.
            if (version > entry.LatestVersionProcessed)
            {
                entry.LatestVersionProcessed = version;
                mProjectSettingsService.SetSettingValue(SETTING_NAME, settings);
            }
        }
        else
        {
            entry = new ExpressTranslatorSettingsEntry { Id = id, LatestVersionProcessed = version };
            // The new entry is added to the object just read, and the whole object is then written
            // back under the same key.
            settings.Entries.Add(entry);
            mProjectSettingsService.SetSettingValue(SETTING_NAME, settings);
        }
    }

    public void SaveSettings()
    {
        this.mWorkspaceSettingsService.Save();
    }

    private ExpressTranslatorSettingsEntry GetMatchingEntry(ExpressTranslatorSettings settings, string id)
    {
        // Takes the first entry whose Id equals id ignoring case, so "Abc" finds an entry stored
        // as "abc"; an entry with a null Id never matches.
        ExpressTranslatorSettingsEntry result = settings.Entries.FirstOrDefault(e => id.Equals(e.Id, StringComparison.OrdinalIgnoreCase));
        return result;
    }
}
