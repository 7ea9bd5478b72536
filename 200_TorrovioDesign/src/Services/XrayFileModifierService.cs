/*
 * Rewrites the checksum data inside the Xray files that belong to a component. One pair of
 * overloads finds the files through IXrayFileResolverService and lets IXrayChecksumService compute
 * the checksum from the component's container. The other finds files named after an Xray id in the
 * project's _xray_ directory and uses the checksum of a given path. Both feed matching private
 * loops that read each file, update its JSON through IXrayChecksumService and write it back,
 * gzip-compressed for xrayDb.gz files and as plain text otherwise.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Torrovio.RaltaRix;
using Torrovio.Shared;

namespace Torrovio.Design.Services
{
	/// <inheritdoc />
	[Service(typeof(IXrayFileModifierService), ServiceType.Singleton, SupportedContainers.Studio)]
	public class XrayFileModifierService: IXrayFileModifierService
	{
		private const string XRAY_DIRECTORY = "_xray_";

		private readonly IDIProvider mDIProvider;
		private readonly IFileService mFileService;
		private readonly ICompressionService mCompressionService;
		private readonly IXrayChecksumService mXrayChecksumService;
		private readonly IDirectoryService mDirectoryService;
		private readonly ILogger mLogger;

		/// <summary>
		/// Initializes a new instance of the <see cref="XrayFileModifierService"/> class.
		/// </summary>
		/// <param name="diProvider">Instance of the <see cref="IDIProvider"/>.</param>
		/// <param name="fileService">Instance of the <see cref="IFileService"/>.</param>
		/// <param name="compressionService">Instance of the <see cref="ICompressionService"/>.</param>
		/// <param name="xrayChecksumService">Instance of the <see cref="IXrayChecksumService"/>.</param>
		/// <param name="directoryService">Instance of the <see cref="IDirectoryService"/>.</param>
		/// <param name="logger">Instance of the <see cref="ILogger"/>.</param>
		public XrayFileModifierService(IDIProvider diProvider, IFileService fileService,
			ICompressionService compressionService, IXrayChecksumService xrayChecksumService,
			IDirectoryService directoryService, ILogger logger)
		{
			mDIProvider = diProvider;
			mFileService = fileService;
			mCompressionService = compressionService;
			mXrayChecksumService = xrayChecksumService;
			mDirectoryService = directoryService;
			mLogger = logger;
		}

		/// <inheritdoc />
		public void UpdateXrayChecksum(global::RaltaRix.Design.ComponentIdentity compId) 
			=> UpdateXrayChecksum(null, compId);

		/// <inheritdoc />
		public void UpdateXrayChecksum(global::RaltaRix.Design.ComponentIdentity oldCompId, global::RaltaRix.Design.ComponentIdentity newCompId)
		{
			if (global::RaltaRix.Design.ComponentIdentity.IsNullOrEmpty(newCompId))
			{
				throw new ArgumentNullException(nameof(newCompId));
			}

			// The resolver is fetched from the DI provider on each call instead of being injected
			// through the constructor.
			var xrayFileResolverService = mDIProvider.GetInstance<IXrayFileResolverService>();
			var xrayFiles = xrayFileResolverService.GetXrayFiles(newCompId, false);

			// An empty oldCompId leaves existing checksum entries in place; a given one has its
			// entry removed from each file.
			InternalUpdateXrayChecksum(oldCompId, newCompId, xrayFiles);
		}

		/// <inheritdoc />
		public void UpdateXrayChecksum(string projectPath, string path, global::RaltaRix.Design.ComponentIdentity compId, string xrayId)
		{
			if (string.IsNullOrEmpty(projectPath))
			{
				throw new ArgumentNullException(nameof(projectPath));
			}
			
			if (string.IsNullOrEmpty(path))
			{
				throw new ArgumentNullException(nameof(path));
			}
			
			if (global::RaltaRix.Design.ComponentIdentity.IsNullOrEmpty(compId))
			{
				throw new ArgumentNullException(nameof(compId));
			}

			if (string.IsNullOrEmpty(xrayId))
			{
				throw new ArgumentNullException(nameof(xrayId));
			}
			
			// Only files matching the pattern "{xrayId}.*" in projectPath/_xray_ are considered;
			// if none are found, nothing is written.
			var xrayFiles =
	            mDirectoryService.GetFiles(Path.Combine(projectPath, XRAY_DIRECTORY), $"{xrayId}.*", false);
			
			if (xrayFiles == null || !xrayFiles.Any())
			{
				return;
			}
			
			// This call resolves to the private overload that takes a path, because the second
			// argument is a string; compId becomes the key, and path names the file whose checksum
			// is stored.
			InternalUpdateXrayChecksum(compId, path, xrayFiles);
		}

		private void InternalUpdateXrayChecksum(global::RaltaRix.Design.ComponentIdentity oldCompId, global::RaltaRix.Design.ComponentIdentity newCompId, IEnumerable<string> xrayFiles)
		{
			// Each file has its own try block, so a read, parse or write failure is logged as a
			// warning and the loop moves on; callers get no exception for a single bad file.
			foreach (var xrayFile in xrayFiles)
			{
				try
				{
					// Names ending in xrayDb.gz, in any letter case, are treated as UTF-8 JSON
					// inside compressed bytes and written back compressed; every other file is
					// read and written as text.
					if (xrayFile.EndsWith("xrayDb.gz", StringComparison.OrdinalIgnoreCase))
					{
						var gzipContents = mFileService.ReadAllBytes(xrayFile);
						var contentsData = mCompressionService.Decompress(gzipContents);
						var contents = Encoding.UTF8.GetString(contentsData);

						// Blank contents are skipped and the file is left unchanged, since
						// UpdateChecksum rejects empty contents.
						if (string.IsNullOrWhiteSpace(contents))
						{
							continue;
						}

						// Uses the overload that computes the checksum from the container file of
						// newCompId.
						var modifiedContents = mXrayChecksumService.UpdateChecksum(contents, oldCompId, newCompId);
						mFileService.WriteAllBytes(xrayFile, mCompressionService.Compress(Encoding.UTF8.GetBytes(modifiedContents)));
					}
					else
					{
						var contents = mFileService.ReadAllText(xrayFile);
						if (string.IsNullOrWhiteSpace(contents))
						{
							continue;
						}

						var modifiedContents = mXrayChecksumService.UpdateChecksum(contents, oldCompId, newCompId);
						mFileService.WriteAllText(xrayFile, modifiedContents);
					}
				}
				catch (Exception e)
				{
					mLogger.LogWarning<XrayFileModifierService>(StudioLoggerConsts.UPGRADE, e, $"Error occurred while upgrading file '{xrayFile}'.");
				}
			}
		}
		
		/// <summary>
		/// Follows the same steps as the loop above, except that the checksum comes from the file
		/// at path rather than from a container lookup.
		/// </summary>
		private void InternalUpdateXrayChecksum(global::RaltaRix.Design.ComponentIdentity compId, string path, IEnumerable<string> xrayFiles)
		{
			foreach (var xrayFile in xrayFiles)
			{
				try
				{
					if (xrayFile.EndsWith("xrayDb.gz", StringComparison.OrdinalIgnoreCase))
					{
						var gzipContents = mFileService.ReadAllBytes(xrayFile);
						var contentsData = mCompressionService.Decompress(gzipContents);
						var contents = Encoding.UTF8.GetString(contentsData);

						if (string.IsNullOrWhiteSpace(contents))
						{
							continue;
						}

						var modifiedContents = mXrayChecksumService.UpdateChecksum(contents, path, compId);
						mFileService.WriteAllBytes(xrayFile, mCompressionService.Compress(Encoding.UTF8.GetBytes(modifiedContents)));
					}
					else
					{
						var contents = mFileService.ReadAllText(xrayFile);
						if (string.IsNullOrWhiteSpace(contents))
						{
							continue;
						}

						var modifiedContents = mXrayChecksumService.UpdateChecksum(contents, path, compId);
						mFileService.WriteAllText(xrayFile, modifiedContents);
					}
				}
				catch (Exception e)
				{
					mLogger.LogWarning<XrayFileModifierService>(StudioLoggerConsts.UPGRADE, e, $"Error occurred while upgrading file '{xrayFile}'.");
				}
			}
		}
	}
}
