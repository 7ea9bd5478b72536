using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace RaltaRix.ComponentModel
{
    /// <summary>
    /// A file path that may lie in one of the well-known folders (<see cref="FolderType"/>).
    /// Its text form names such a folder as "%Folder%" in place of the folder's directory, e.g.
    /// "%Desktop%\report.xlsx", so that a project keeps working where that folder lies elsewhere.
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(ExpandableFilePathConverter))]
    public class ExpandableFilePath
    {
        private const char TOKEN = '%';

        public ExpandableFilePath(string filePath)
        {
            FilePath = ConvertFromFolderTypePath(filePath, out FolderType folder);
            Folder = folder;
        }

        public ExpandableFilePath(string filePath, FolderType folder)
        {
            FilePath = ConvertFromFolderTypePath(filePath);
            Folder = folder;
        }

        /// <summary>
        /// A new empty path (a new instance each time, so that it may be changed).
        /// </summary>
        public static ExpandableFilePath Empty => new ExpandableFilePath(string.Empty);

        /// <summary>
        /// The full path, with any folder expanded.
        /// </summary>
        public string FilePath { get; set; }

        /// <summary>
        /// The well-known folder the path is kept relative to; None keeps it as it is.
        /// </summary>
        public FolderType Folder { get; set; }

        public bool IsEmpty => string.IsNullOrEmpty(FilePath);

        /// <summary>
        /// The directory of a well-known folder; empty for None.
        /// </summary>
        public static string GetFolderTypePath(FolderType folder)
        {
            switch (folder)
            {
                case FolderType.None: return string.Empty;
                case FolderType.Deployment: return AppDomain.CurrentDomain.BaseDirectory;
                case FolderType.Temporary: return Path.GetTempPath();
                case FolderType.System: return Environment.SystemDirectory;
                case FolderType.Windows: return Environment.GetFolderPath(Environment.SpecialFolder.Windows);
                case FolderType.ProgramFiles: return Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                case FolderType.Application: return Path.GetDirectoryName(typeof(ExpandableFilePath).Assembly.Location);
                case FolderType.HostApplication:
                    Assembly host = Assembly.GetEntryAssembly();
                    return host != null ? Path.GetDirectoryName(host.Location) : AppDomain.CurrentDomain.BaseDirectory;
                case FolderType.LocalApplicationData: return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                case FolderType.CommonApplicationData: return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                case FolderType.ApplicationData: return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                case FolderType.Documents: return Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                case FolderType.Personal: return Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                case FolderType.Templates: return Environment.GetFolderPath(Environment.SpecialFolder.Templates);
                case FolderType.Pictures: return Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
                case FolderType.Music: return Environment.GetFolderPath(Environment.SpecialFolder.MyMusic);
                case FolderType.Desktop: return Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                case FolderType.PublicFolder: return Environment.GetEnvironmentVariable("PUBLIC") ?? string.Empty;
                default: throw new ArgumentOutOfRangeException(nameof(folder), folder, null);
            }
        }

        /// <summary>
        /// The well-known folder with the longest directory that holds the path; None when no folder does.
        /// </summary>
        public static FolderType GetFolderType(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
                return FolderType.None;
            FolderType found = FolderType.None;
            int foundLength = 0;
            foreach (FolderType folder in Enum.GetValues(typeof(FolderType)).Cast<FolderType>())
            {
                string folderPath = TrimSeparator(GetFolderTypePath(folder));
                if (folderPath.Length > foundLength && IsInFolder(filePath, folderPath))
                {
                    found = folder;
                    foundLength = folderPath.Length;
                }
            }
            return found;
        }

        /// <summary>
        /// Expands a leading "%Folder%" of the text to that folder's directory; other text stays as it is.
        /// </summary>
        public static string ConvertFromFolderTypePath(string path)
        {
            return ConvertFromFolderTypePath(path, out _);
        }

        private static string ConvertFromFolderTypePath(string path, out FolderType folder)
        {
            folder = FolderType.None;
            if (string.IsNullOrEmpty(path) || path[0] != TOKEN)
                return path ?? string.Empty;
            int end = path.IndexOf(TOKEN, 1);
            if (end < 0 || !Enum.TryParse(path.Substring(1, end - 1), true, out FolderType token) ||
                !Enum.IsDefined(typeof(FolderType), token) || token == FolderType.None)
                return path;
            folder = token;
            return TrimSeparator(GetFolderTypePath(token)) + path.Substring(end + 1);
        }

        /// <summary>
        /// The text form: the path with its folder's directory put back as "%Folder%".
        /// </summary>
        public override string ToString()
        {
            if (IsEmpty)
                return string.Empty;
            if (Folder != FolderType.None)
            {
                string folderPath = TrimSeparator(GetFolderTypePath(Folder));
                if (folderPath.Length > 0 && IsInFolder(FilePath, folderPath))
                    return TOKEN + Folder.ToString() + TOKEN + FilePath.Substring(folderPath.Length);
            }
            return FilePath;
        }

        public override bool Equals(object obj)
        {
            return obj is ExpandableFilePath other &&
                   string.Equals(FilePath ?? string.Empty, other.FilePath ?? string.Empty, StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            return StringComparer.OrdinalIgnoreCase.GetHashCode(FilePath ?? string.Empty);
        }

        public static bool operator ==(ExpandableFilePath left, ExpandableFilePath right)
        {
            return ReferenceEquals(left, right) || (!ReferenceEquals(left, null) && left.Equals(right));
        }

        public static bool operator !=(ExpandableFilePath left, ExpandableFilePath right)
        {
            return !(left == right);
        }

        /// <summary>The full path.</summary>
        public static implicit operator string(ExpandableFilePath path)
        {
            return path?.FilePath;
        }

        /// <summary>A path from its text form (see <see cref="ToString"/>).</summary>
        public static implicit operator ExpandableFilePath(string path)
        {
            return new ExpandableFilePath(path);
        }

        private static string TrimSeparator(string path)
        {
            return string.IsNullOrEmpty(path) ? string.Empty : path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        }

        private static bool IsInFolder(string filePath, string folderPath)
        {
            if (folderPath.Length == 0 || !filePath.StartsWith(folderPath, StringComparison.OrdinalIgnoreCase))
                return false;
            return filePath.Length == folderPath.Length ||
                   filePath[folderPath.Length] == Path.DirectorySeparatorChar ||
                   filePath[folderPath.Length] == Path.AltDirectorySeparatorChar;
        }
    }

    /// <summary>
    /// Converts an <see cref="ExpandableFilePath"/> to and from its text form.
    /// </summary>
    public class ExpandableFilePathConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string text)
                return new ExpandableFilePath(text);
            return base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is ExpandableFilePath path)
                return path.ToString();
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
