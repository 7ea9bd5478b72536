/*
 * Returns a workbook hierarchy as JSON for a file path, building it through the injected builder
 * and serializer and caching the result per path. A cached string is reused only when the password
 * matches ordinally and the file's last write time is unchanged; otherwise the hierarchy is
 * rebuilt and the entry replaced. An empty path or a missing file yields null. Build or
 * serialization failures are logged and also yield null, and nothing is cached for them, so the
 * next call tries again.
 */
using System;
using System.Collections.Concurrent;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using RaltaRix.Office.Excel.Hierarchy.Models;

namespace RaltaRix.Office.Excel.Hierarchy
{
    [Service(typeof(IExcelHierarchyService))]
	public class ExcelHierarchyService : IExcelHierarchyService
	{
		private const string LOG_CATEGORY		= "AI";

		private readonly ILogger					mLogger;
		private readonly IFileService				mFileService;
		private readonly IExcelHierarchyBuilder		mHierarchyBuilder;
		private readonly ISerializerService			mSerializerService;

		private readonly ConcurrentDictionary<string, CacheEntry> mCache;

		// ----------------------------------------------------------------
		public ExcelHierarchyService(ILogger logger, IFileService fileService, IExcelHierarchyBuilder hierarchyBuilder, ISerializerService serializerService)
		{
			this.mLogger			= logger;
			this.mFileService		= fileService;
			this.mHierarchyBuilder	= hierarchyBuilder;
			this.mSerializerService	= serializerService;

			// Paths compare ignoring case, so Book.xlsx and BOOK.XLSX share one entry; two
			// simultaneous misses for one path may both build, and the later store wins.
			this.mCache = new ConcurrentDictionary<string, CacheEntry>(StringComparer.OrdinalIgnoreCase);
		}

		// ----------------------------------------------------------------
		public string GetHierarchyJson(string filePath, string password = null)
		{
			if (string.IsNullOrWhiteSpace(filePath))
				return null;

			if (!this.mFileService.FileExists(filePath))
			{
				this.mLogger.LogWarning<ExcelHierarchyService>(LOG_CATEGORY, $"Excel file not found: {filePath}");
				return null;
			}

			// The timestamp is read before building, so a write during the build leaves the stored
			// time older than the file and the next call rebuilds.
			DateTime lastWriteUtc = System.IO.File.GetLastWriteTimeUtc(filePath);
			if (this.mCache.TryGetValue(filePath, out CacheEntry cached) && string.Equals(cached.Password, password, StringComparison.Ordinal) && cached.LastWriteUtc == lastWriteUtc)
			{
				this.mLogger.LogDebug<ExcelHierarchyService>(LOG_CATEGORY, $"Returning cached hierarchy for '{filePath}'.");
				return cached.Json;
			}

			try
			{
				ExcelWorkbookHierarchy hierarchy = this.mHierarchyBuilder.BuildHierarchy(filePath, password);
				string json = this.mSerializerService.Serialize(hierarchy, SerializationType.None);

				this.mCache[filePath] = new CacheEntry(password, json) { LastWriteUtc = lastWriteUtc };

				this.mLogger.LogDebug<ExcelHierarchyService>(LOG_CATEGORY, $"Built and cached hierarchy for '{filePath}'.");
				return json;
			}
			catch (Exception ex)
			{
				this.mLogger.LogError<ExcelHierarchyService>(LOG_CATEGORY, ex, $"Failed to build Excel hierarchy for '{filePath}'.");
				return null;
			}
		}

		// ----------------------------------------------------------------
		private sealed record CacheEntry(string Password, string Json)
		{
			public DateTime LastWriteUtc { get; init; }
		}
	}
}
