/*
 * Backs up a directory by compressing it into a zip archive, by default in a Backups folder beside
 * it. The public overloads narrow down to the three-argument Backup, which checks its arguments,
 * creates the destination folder if needed, picks a free archive name with GetBackupPath and hands
 * both paths to the compression service. It returns the archive path, or null when the source is
 * not an existing directory.
 */
using System;
using System.IO;
using Torrovio.Shared;

namespace Torrovio.Core.Shared.Services
{
	/// <summary>
	/// The service used to backup directories/files.
	/// </summary>
	[Registration(RegistrationType.Transient)]
	public class BackupService : IBackupService
	{
		private readonly IDirectoryService mDirectoryService;

		private readonly IFileService mFileService;

		private readonly IFileCompressionService mFileCompressionService;

		/// <summary>
		/// The basic constructor.
		/// </summary>
		/// <param name="directoryService">The directory service.</param>
		/// <param name="fileService">The file service.</param>
		/// <param name="fileCompressionService">the file compression service.</param>
		public BackupService(IDirectoryService directoryService, IFileService fileService,
		                     IFileCompressionService fileCompressionService)
		{
			mDirectoryService = directoryService;
			mFileService = fileService;
			mFileCompressionService = fileCompressionService;
		}


		/// <inheritdoc />
		public string Backup(string path)
		{
			return Backup(path, BackupOption.Number);
		}

		/// <inheritdoc />
		public string Backup(string path, BackupOption backupOption)
		{
			if (string.IsNullOrEmpty(path))
			{
				throw new ArgumentNullException(nameof(path));
			}

			// With the default options, C:\data\proj is archived under C:\data\Backups as
			// proj_N.zip.
			var backupsDirectory = Path.Combine(Path.GetDirectoryName(path), "Backups");
			var destinationPath = Path.Combine(backupsDirectory, Path.GetFileName(path));
			return Backup(path, destinationPath, backupOption);
		}

		/// <inheritdoc />
		public string Backup(string path, string destinationPath, BackupOption backupOption)
		{
			if (string.IsNullOrEmpty(path))
			{
				throw new ArgumentNullException(nameof(path));
			}

			if (string.IsNullOrEmpty(destinationPath))
			{
				throw new ArgumentNullException(nameof(destinationPath));
			}

			// Only directories are backed up; a plain file path, or one that does not exist,
			// returns null without creating anything.
			if (!mDirectoryService.DirectoryExists(path))
			{
				return null;
			}

			var directoryName = Path.GetDirectoryName(destinationPath);
			if (!mDirectoryService.DirectoryExists(directoryName))
			{
				mDirectoryService.CreateDirectory(directoryName);
			}

			var destination = GetBackupPath(destinationPath, backupOption);
			mFileCompressionService.CreateArchive(path, destination);
			return destination;
		}

		private string GetBackupPath(string path, BackupOption backupOption)
		{
			var fullPath = Path.GetFileName(path);
			var backupFileName = fullPath;
			// The counter starts at 1 and rises while the candidate exists as a folder, a file or
			// a zip, so with Backups\proj_1.zip present the result is proj_2.zip.
			if (backupOption.HasFlag(BackupOption.Number))
			{
				var number = 1;
				var backupFullPath = $"{path}_{number}";
				while (mDirectoryService.DirectoryExists(backupFullPath) ||
				       mFileService.FileExists(backupFullPath) ||
				       mFileService.FileExists(backupFullPath + ".zip"))
				{
					backupFullPath = $"{path}_{++number}";
				}

				backupFileName = Path.GetFileName(backupFullPath);
			}

			// The local time in yyyyMMddHHmmss form is put in front of the name, after any
			// numbering.
			if (backupOption.HasFlag(BackupOption.Timestamp))
			{
				backupFileName = $"{DateTime.Now:yyyyMMddHHmmss}_{backupFileName}";
			}

			// The extension is added last, so with no flags set the archive is just the source
			// name plus .zip.
			backupFileName += ".zip";
			return Path.Combine(Path.GetDirectoryName(path), backupFileName);
		}
	}
}
