/*
 * Holds one CacheFolderResult chosen through SetCacheFolderResult and exposes its file sets as key
 * sequences, along with its version and version errors.
 */
using Torrovio.Diagnostics.Common;
using Torrovio.Diagnostics.EnvironmentService.DataModels;
using Torrovio.Diagnostics.EnvironmentService.Interfaces;
using System.Collections.Generic;
using ServiceAttribute = Torrovio.RaltaRix.ServiceAttribute;

namespace Torrovio.Diagnostics.EnvironmentService.Services
{
    [Service(typeof(ICacheFolderResultService))]
public class CacheFolderResultService : ICacheFolderResultService
    {
        /// <summary>
        /// Null until SetCacheFolderResult is called, so reading any property first throws
        /// NullReferenceException; each property reads this field anew, so a later selection shows
        /// at once.
        /// </summary>
        private CacheFolderResult mSelectedCacheFolderResult;

        public CacheFolderResultService()
        {
        }

        /// <summary>
        /// Only the dictionary keys are exposed here and in the sibling properties; the stored
        /// values are dropped.
        /// </summary>
        public IEnumerable<string> MissingFiles => mSelectedCacheFolderResult.MissingFiles.Keys;

        public IEnumerable<string> ExtraFiles => mSelectedCacheFolderResult.ExtraFiles.Keys;

        public Dictionary<string, string> VersionErrors => mSelectedCacheFolderResult.VersionErrors;

        public IEnumerable<string> VersionErrorsFiles => mSelectedCacheFolderResult.VersionErrors.Keys;

        public IEnumerable<string> ExpectedFiles => mSelectedCacheFolderResult.ExpectedFiles.Keys;

        public IEnumerable<string> ExistingFiles => mSelectedCacheFolderResult.ExistingFiles.Keys;

        public string Version => mSelectedCacheFolderResult.Version;

        public void SetCacheFolderResult(CacheFolderResult selected)
        {
            mSelectedCacheFolderResult = selected;
        }
    }
}
