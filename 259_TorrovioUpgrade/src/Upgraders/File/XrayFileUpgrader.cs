/*
 * Refreshes Xray checksums for SpanCode designer files. It reads the file's component id and its
 * XrayMasterNames design value. For each listed master, it asks the Xray file modifier service to
 * update the checksum relative to the project's folder. Files without a component id or without
 * master names are left untouched, and the upgrade always reports success.
 */
using System.Collections.Generic;
using System.IO;
using RaltaRix.Design;
using Torrovio.Core;
using Torrovio.Core.ComponentServices;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.Studio.Exports;

namespace Torrovio.Upgrade.Upgraders.File
{
	/// <summary>
	/// Responsible for upgrading Xray-related settings stored with .pgc files (.Net or RML) that had a Xray widget, 
	/// so that they properly reference the team library if the xray.pgc file is transitioned from local to global.
	/// </summary>
	[Service(typeof(IXrayFileUpgrader))]
	public class XrayFileUpgrader : BaseFileUpgrader, IXrayFileUpgrader
	{
		private readonly IFileSupportService mFileSupportService;
		private readonly IDesignComponentHelperService mDesignComponentHelperService;
		private readonly IXrayFileModifierService mXrayFileModifierService;

		private const string XRAY_MASTER_NAMES = "XrayMasterNames";

		/// <summary>
		/// Initializes a new instance of the <see cref="XrayFileUpgrader" /> class
		/// </summary>
		/// <param name="fileSupportService"><see cref="IFileSupportService"/> instance.</param>
		/// <param name="designComponentHelperService"><see cref="IDesignComponentHelperService"/> instance.</param>
		/// <param name="xrayFileModifierService"><see cref="IXrayFileModifierService"/> instance.</param>
		public XrayFileUpgrader(IFileSupportService fileSupportService, IDesignComponentHelperService designComponentHelperService, IXrayFileModifierService xrayFileModifierService)
		{
			mFileSupportService = fileSupportService;
			mDesignComponentHelperService = designComponentHelperService;
			mXrayFileModifierService = xrayFileModifierService;
		}

		/// <summary>
		/// Determines whether the file should be upgraded by this instance.
		/// </summary>
		/// <returns>
		///   <c>true</c> if this instance should upgrade; otherwise, <c>false</c>.
		/// </returns>
		public override bool ShouldUpgrade()
		{
			// The designer check runs first, so the file type is looked up only for XML designer
			// files; both conditions must hold.
			if (!mFileSupportService.IsXmlDesignerFile(FilePath))
			{
				return false;
			}
			var fileType = mFileSupportService.GetFileType(FilePath);
			if (fileType != KnownFileType.SpanCode)
			{
				return false;
			}
			return true;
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
			errors = null;
			var projectComponentId = mDesignComponentHelperService.GetFileComponentId(FilePath);
			if (ComponentIdentity.IsNullOrEmpty(projectComponentId))
			{
				// A null or empty component id ends the upgrade as successful with no changes.
				return true;
			}
			var xrayMasterNames = mDesignComponentHelperService.GetDesignComponentValues(FilePath, XRAY_MASTER_NAMES);
			if (string.IsNullOrEmpty(xrayMasterNames))
			{
				return true;
			}
			// The value is a comma-separated list, and each entry is cut at its first dot, so
			// 'Main.pgc,Side.pgc' yields Main and Side. An entry with no dot is used whole, and
			// spaces around commas are not trimmed.
			var masterNames = xrayMasterNames.Split(',');
			foreach (var masterName in masterNames)
			{
				var name = masterName.Split('.')[0];
				// The project's folder, not the project file, is passed as the root, and the same
				// component id goes with every master name.
				mXrayFileModifierService.UpdateXrayChecksum(Path.GetDirectoryName(ProjectPath), FilePath, projectComponentId, name);
			}
			return true;
		}
	}
}
