using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Torrovio.Core.Shared.Services
{
	/// <summary>
	/// Matches files against the exclude and include patterns of a project. A pattern is relative to the
	/// given path: '**' stands for any text (folders too), '*' for any text within one name, '?' for one
	/// character; a pattern without a folder part matches a name in any folder. A pattern that matches a
	/// folder matches every file under it. A file is matched when no exclude pattern matches it or an
	/// include pattern does.
	/// </summary>
	[Registration(RegistrationType.Singleton)]
	public class FileMatcher : IFileMatcher
	{
		public bool IsMatched(string path, string file, IEnumerable<string> excludePatterns, IEnumerable<string> includePatterns)
		{
			string relativePath = GetRelativePath(path, file);

			if(includePatterns != null && includePatterns.Any(p => Matches(p, relativePath)))
			{
				return true;
			}

			return excludePatterns == null || !excludePatterns.Any(p => Matches(p, relativePath));
		}

		public IEnumerable<string> GetMatchedFiles(string path, IEnumerable<string> files, IEnumerable<string> excludePatterns, IEnumerable<string> includePatterns)
		{
			return files.Where(f => IsMatched(path, f, excludePatterns, includePatterns)).ToList();
		}

		private static string GetRelativePath(string path, string file)
		{
			string normalizedFile = file.Replace('\\', '/');
			if(string.IsNullOrEmpty(path))
			{
				return normalizedFile;
			}

			string normalizedPath = path.Replace('\\', '/').TrimEnd('/') + "/";
			return normalizedFile.StartsWith(normalizedPath, StringComparison.OrdinalIgnoreCase)
				? normalizedFile.Substring(normalizedPath.Length)
				: normalizedFile;
		}

		private static bool Matches(string pattern, string relativePath)
		{
			if(string.IsNullOrWhiteSpace(pattern))
			{
				return false;
			}

			Regex regex = ToRegex(pattern);

			// The file itself, then each folder it stands in.
			string candidate = relativePath;
			while(!string.IsNullOrEmpty(candidate))
			{
				if(regex.IsMatch(candidate))
				{
					return true;
				}

				int index = candidate.LastIndexOf('/');
				candidate = index > 0 ? candidate.Substring(0, index) : null;
			}

			return false;
		}

		private static Regex ToRegex(string pattern)
		{
			string normalized = pattern.Trim().Replace('\\', '/');
			while(normalized.StartsWith("./") || normalized.StartsWith("/"))
			{
				normalized = normalized.Substring(normalized.StartsWith("/") ? 1 : 2);
			}
			normalized = normalized.TrimEnd('/');

			StringBuilder builder = new StringBuilder("^");
			if(!normalized.Contains("/") && !normalized.StartsWith("**"))
			{
				builder.Append("(.*/)?");
			}

			for(int i = 0; i < normalized.Length; i++)
			{
				char c = normalized[i];
				if(c == '*' && i + 1 < normalized.Length && normalized[i + 1] == '*')
				{
					i++;
					if(i + 1 < normalized.Length && normalized[i + 1] == '/')
					{
						i++;
						builder.Append("(.*/)?");
					}
					else
					{
						builder.Append(".*");
					}
				}
				else if(c == '*')
				{
					builder.Append("[^/]*");
				}
				else if(c == '?')
				{
					builder.Append("[^/]");
				}
				else
				{
					builder.Append(Regex.Escape(c.ToString()));
				}
			}

			builder.Append("$");
			return new Regex(builder.ToString(), RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
		}
	}
}
