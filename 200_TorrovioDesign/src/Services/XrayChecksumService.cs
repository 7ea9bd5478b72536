/*
 * Keeps the AdapterChecksums map inside Xray JSON contents current. Each public overload checks
 * its arguments and gets a checksum from IChecksumService, either for the container file of the
 * new component id or for a given path, then hands it to InternalUpdateChecksum. That method
 * stores the checksum under the component id's string, removes an old id's entry if one is given,
 * and returns the edited JSON text.
 */
using System;
using Newtonsoft.Json.Linq;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Studio.Shared;

namespace Torrovio.Design.Services
{
	[Service(typeof(IXrayChecksumService), ServiceType.Singleton, SupportedContainers.Studio)]
	public class XrayChecksumService : IXrayChecksumService
	{
		private readonly IWorkspaceContainerService mWorkspaceContainerService;
		private readonly IChecksumService mChecksumService;

		/// <summary>
		/// Initializes a new instance of the <see cref="XrayChecksumService"/> class.
		/// </summary>
		/// <param name="workspaceContainerService">Instance of the <see cref="IWorkspaceContainerService"/>.</param>
		/// <param name="checksumService">Instance of the <see cref="IChecksumService"/>.</param>
		public XrayChecksumService(IWorkspaceContainerService workspaceContainerService,
			IChecksumService checksumService)
		{
			mWorkspaceContainerService = workspaceContainerService;
			mChecksumService = checksumService;
		}

		/// <inheritdoc />
		public string UpdateChecksum(string contents, global::RaltaRix.Design.ComponentIdentity compId) =>
			UpdateChecksum(contents, oldCompId: null, newCompId: compId);

		/// <inheritdoc />
		public string UpdateChecksum(string contents, global::RaltaRix.Design.ComponentIdentity oldCompId,
			global::RaltaRix.Design.ComponentIdentity newCompId)
		{
			// Contents must be non-empty JSON object text, because InternalUpdateChecksum parses
			// them with JObject.Parse.
			if (string.IsNullOrEmpty(contents))
			{
				throw new ArgumentNullException(nameof(contents));
			}

			if (global::RaltaRix.Design.ComponentIdentity.IsNullOrEmpty(newCompId))
			{
				throw new ArgumentNullException(nameof(newCompId));
			}

			// The checksum is taken from the container file found for newCompId, not from any file
			// named in contents.
			var newContainerFileInformation = mWorkspaceContainerService.GetContainerFile(newCompId.ToString());
			var checksum = mChecksumService.GenerateFileChecksum(newContainerFileInformation.Path);

			return InternalUpdateChecksum(contents, oldCompId, newCompId, checksum);
		}

		/// <inheritdoc />
		public string UpdateChecksum(string contents, string path, global::RaltaRix.Design.ComponentIdentity compId)
		{
			if (string.IsNullOrEmpty(contents))
			{
				throw new ArgumentNullException(nameof(contents));
			}

			if (string.IsNullOrEmpty(path))
			{
				throw new ArgumentNullException(nameof(path));
			}

			if (global::RaltaRix.Design.ComponentIdentity.IsNullOrEmpty(compId))
			{
				throw new ArgumentNullException(nameof(compId));
			}

			var checksum = mChecksumService.GenerateFileChecksum(path);
			return InternalUpdateChecksum(contents, null, compId, checksum);
		}

		private string InternalUpdateChecksum(string contents, global::RaltaRix.Design.ComponentIdentity oldCompId,
			global::RaltaRix.Design.ComponentIdentity newCompId, string checksum)
		{
			var key = newCompId.ToString();
			var checksumsToken = string.IsNullOrEmpty(contents) ? new JObject() : JObject.Parse(contents);
			// If no AdapterChecksums object exists yet, a new one holding only this key is added
			// and oldCompId is ignored. Otherwise the old entry is removed before the new key is
			// set, so moving a checksum between ids leaves a single entry.
			if (checksumsToken["AdapterChecksums"] is not JObject checksumItems)
			{
				checksumsToken.Add("AdapterChecksums", JObject.Parse($@"{{""{key}"":""{checksum}""}}"));
			}
			else
			{
				if (!global::RaltaRix.Design.ComponentIdentity.IsNullOrEmpty(oldCompId))
				{
					checksumItems.Remove(oldCompId.ToString());
				}

				// Example: {"AdapterChecksums":{"A":"x"}} with old id A, new id B and checksum y
				// becomes {"AdapterChecksums":{"B":"y"}}; with no old id, A stays beside B.
				checksumItems[key] = JToken.Parse("\"" + checksum + "\"");
			}

			// JObject.ToString() writes indented JSON, so the returned text may be laid out
			// differently from the input.
			return checksumsToken.ToString();
		}
	}
}
