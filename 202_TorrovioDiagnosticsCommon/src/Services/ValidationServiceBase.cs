using Torrovio.Diagnostics.Common.Startup.Services;

namespace Torrovio.Diagnostics.Common.Services;

/// <summary>
/// Validates the values of a diagnostics service's settings and options. A value that is not valid is logged as a
/// warning naming its key and gives false; directories and files come back expanded (environment and Torrovio
/// folder variables) and strings trimmed.
/// </summary>
public abstract class ValidationServiceBase : IValidationService
{
    public const string CLASS_NAME = nameof(ValidationServiceBase);

    /// <summary>
    /// What separates the directories of a directory list.
    /// </summary>
    private const char DIRECTORY_LIST_SEPARATOR = ';';

    /// <summary>
    /// What separates the numbers of a number sequence.
    /// </summary>
    private const char SEQUENCE_SEPARATOR = ',';

    protected readonly IFileSystemService mFileSystemService;
    protected readonly IPathService mPathService;
    protected readonly IFileLoggerService mFileLoggerService;

    protected ValidationServiceBase(IFileSystemService fileSystemService, IPathService pathService, IFileLoggerService fileLoggerService)
    {
        mFileSystemService = fileSystemService;
        mPathService = pathService;
        mFileLoggerService = fileLoggerService;
    }

    public bool ValidateString(string key, string value, out string validStr)
    {
        validStr = value?.Trim() ?? string.Empty;
        if (validStr.Length == 0)
        {
            return Invalid(nameof(ValidateString), key, value);
        }

        return true;
    }

    public bool ValidateBool(string key, string value)
    {
        return bool.TryParse(value?.Trim(), out _) || Invalid(nameof(ValidateBool), key, value);
    }

    public bool ValidateBooleanValue(string key, string value, out BooleanValues validBooleanValue)
    {
        if (!Enum.TryParse(value?.Trim(), true, out validBooleanValue) || !Enum.IsDefined(typeof(BooleanValues), validBooleanValue))
        {
            return Invalid(nameof(ValidateBooleanValue), key, value);
        }

        return true;
    }

    public bool ValidateInt(string key, string value)
    {
        return int.TryParse(value?.Trim(), out _) || Invalid(nameof(ValidateInt), key, value);
    }

    public bool ValidateSequenceInt(string key, string value)
    {
        if (string.IsNullOrWhiteSpace(value) || !value.Split(SEQUENCE_SEPARATOR).All(number => int.TryParse(number.Trim(), out _)))
        {
            return Invalid(nameof(ValidateSequenceInt), key, value);
        }

        return true;
    }

    public bool ValidateFile(string key, string value, out string validFile)
    {
        validFile = string.Empty;
        string path = string.IsNullOrWhiteSpace(value) ? null : Environment.ExpandEnvironmentVariables(value.Trim());
        if (string.IsNullOrEmpty(path) || !mFileSystemService.FileExists(path))
        {
            return Invalid(nameof(ValidateFile), key, value);
        }

        validFile = path;
        return true;
    }

    public bool ValidateDirectory(string key, string value, out string validDir)
    {
        validDir = string.Empty;
        string path = string.IsNullOrWhiteSpace(value) ? null : ExpandDirectory(value.Trim());
        if (string.IsNullOrEmpty(path) || !mFileSystemService.DirectoryExists(path))
        {
            return Invalid(nameof(ValidateDirectory), key, value);
        }

        validDir = path;
        return true;
    }

    public bool ValidateDirectoryList(string key, string value, out string validDirList)
    {
        validDirList = string.Empty;
        if (string.IsNullOrWhiteSpace(value))
        {
            return Invalid(nameof(ValidateDirectoryList), key, value);
        }

        var directories = new List<string>();
        foreach (string directory in value.Split(new[] { DIRECTORY_LIST_SEPARATOR }, StringSplitOptions.RemoveEmptyEntries))
        {
            if (!ValidateDirectory(key, directory, out string validDirectory))
            {
                return false;
            }

            directories.Add(validDirectory);
        }

        validDirList = string.Join(DIRECTORY_LIST_SEPARATOR.ToString(), directories);
        return true;
    }

    private string ExpandDirectory(string directory)
    {
        try
        {
            return mPathService.ExpandDirectoryPath(directory);
        }
        catch (Exception exception)
        {
            mFileLoggerService.Warn($"{CLASS_NAME}.{nameof(ExpandDirectory)}: Cannot expand '{directory}': {exception.Message}");
            return null;
        }
    }

    private bool Invalid(string method, string key, string value)
    {
        mFileLoggerService.Warn($"{CLASS_NAME}.{method}: {value} is not a valid value for key: {key}.", LogCategories.Validation);
        return false;
    }
}
