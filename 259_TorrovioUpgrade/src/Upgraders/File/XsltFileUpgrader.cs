/*
 * Brings XML designer files up to the latest XSLT transformation. ShouldUpgrade compares the
 * file's design component version with the transformation service's latest version. Upgrade
 * applies every newer transformation in the order the service lists them, feeding each output into
 * the next. The result is saved and the file's version is stamped only when at least one
 * transformation ran.
 */
using System.Collections.Generic;
using Torrovio.Core.ComponentServices;
using Torrovio.Design;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Studio.Exports;
using Torrovio.Upgrade.Services;

namespace Torrovio.Upgrade.Upgraders.File
{
	/// <summary>
	/// Upgrades any files that require a transformation using XSLT when upgrading
	/// </summary>
	[Service(typeof(IXsltFileUpgrader))]
	[UpgraderOrder(1)]
	public class XsltFileUpgrader : BaseFileUpgrader, IXsltFileUpgrader
	{
		private readonly IFileSupportService mFileSupportService;
		private readonly IDesignComponentHelperService mDesignComponentHelperService;
		private readonly ITransformationService mTransformationService;
		private readonly IPersistenceService mPersistenceService;
		private readonly ILogger mLogger;

		/// <summary>
		/// Initializes a new instance of the <see cref="XsltFileUpgrader" /> class
		/// </summary>
		/// <param name="fileSupportService">The file support service.</param>
		/// <param name="designComponentHelperService">The design component helper service.</param>
		/// <param name="transformationService">The transformation service</param>
		/// <param name="persistenceService">The persistence service.</param>
		/// <param name="logger"><see cref="ILogger"/> instance.</param>
		public XsltFileUpgrader(IFileSupportService fileSupportService, IDesignComponentHelperService designComponentHelperService, ITransformationService transformationService, IPersistenceService persistenceService, ILogger logger)
		{
			mFileSupportService = fileSupportService;
			mDesignComponentHelperService = designComponentHelperService;
			mTransformationService = transformationService;
			mPersistenceService = persistenceService;
			mLogger = logger;
		}

		/// <summary>
		/// Determines whether the file should be upgraded by this instance.
		/// </summary>
		/// <returns>
		///   <c>true</c> if this instance should upgrade; otherwise, <c>false</c>.
		/// </returns>
		public override bool ShouldUpgrade()
		{
			var fileType = mFileSupportService.GetFileType(FilePath);
			if (!mFileSupportService.IsXmlDesignerFileType(fileType))
			{
				return false;
			}
			var fileVersion = mDesignComponentHelperService.GetDesignComponentVersion(FilePath);
			var latestVersion = mTransformationService.GetTransformationVersion();
			// An unknown latest or file version also counts as needing an upgrade. For example,
			// file version 3 against latest 5 returns true, while 5 against 5 returns false.
			return latestVersion == null || fileVersion == null || fileVersion < latestVersion;
		}

		/// <summary>
		/// Upgrades the specified file.
		/// </summary>
		/// <param name="errors">Any errors encountered, or <c>null</c> if none.</param>
		/// <returns>
		///   <c>true</c> if the file was successfully upgraded, otherwise <c>false</c>.
		/// </returns>
		public override bool Upgrade(out IEnumerable<ProjectUpgradeError> errors)
		{
			var version = mDesignComponentHelperService.GetDesignComponentVersion(FilePath);
			string contents = null;
			var isUpgraded = false;
			foreach (var transformationVersion in mTransformationService.GetTransformationVersions())
			{
				// Versions at or below the file's own are skipped, and with a null file version
				// every transformation applies. For file version 2 and listed versions 1, 2, 3, 4,
				// only 3 and then 4 run.
				if (version != null && transformationVersion <= version)
				{
					continue;
				}
				// The file is read once, and only when a transformation will actually run, so a
				// file that is already current is never loaded.
				if (contents == null)
				{
					contents = mPersistenceService.Load(FilePath);
				}
				contents = mTransformationService.TransformContents(contents, transformationVersion);
				mLogger.LogDebug<XsltFileUpgrader>(StudioLoggerConsts.UPGRADE, $@"Applied XSLT transformation version {transformationVersion} to: {FilePath}");
				isUpgraded = true;
			}
			if (isUpgraded)
			{
				mPersistenceService.Save(FilePath, contents);
				// The stamped version is the service's latest version, not the last one applied,
				// and it is written after the transformed contents are saved.
				mDesignComponentHelperService.UpdateDesignComponentVersion(FilePath, mTransformationService.GetTransformationVersion());
			}
			errors = null;
			return true;
		}
	}
}
