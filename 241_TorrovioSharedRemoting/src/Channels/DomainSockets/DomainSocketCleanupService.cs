/*
 * Deletes a socket file at an absolute path if it exists. A null or empty path throws
 * ArgumentNullException, and a missing file is a no-op.
 */
using System;

using Torrovio.Shared.Remoting.Common;

namespace Torrovio.Shared.Remoting.Channels.DomainSockets
{
	/// <summary>
	/// Cleans up Domain socket files.
	/// </summary>
	public class DomainSocketCleanupService : IDomainSocketCleanupService
	{
		private readonly IFileService mFileService;

		/// <summary>
		/// Constructs a DomainSocketCleanupService object.
		/// </summary>
		/// <param name="fileService">File service.</param>
		public DomainSocketCleanupService(IFileService fileService)
		{
			mFileService = fileService;
		}

		/// <summary>
		/// Closes a socket.
		/// </summary>
		/// <param name="socketPath">Absolute path to socket.</param>
		public void CloseSocket(string socketPath)
		{
			if (string.IsNullOrEmpty(socketPath))
			{
				throw new ArgumentNullException(nameof(socketPath));
			}

			// Because the file is checked first, a second close on an already deleted path does
			// nothing.
			if (mFileService.FileExists(socketPath))
			{
				mFileService.DeleteFile(socketPath);
			}
		}
	}
}
