/*
 * Validation contract: each method checks a string value stored under a key and returns whether it
 * passed, and some also hand back the validated form through an out parameter.
 */
namespace Torrovio.Diagnostics.Common.Services;

/// <summary>
/// Validation contract for diagnostics services.
/// </summary>
public interface IValidationService
{
    bool ValidateString(string key, string value, out string validStr);
    bool ValidateBool(string key, string value);
    bool ValidateBooleanValue(string key, string value, out BooleanValues validBooleanValue);
    bool ValidateInt(string key, string value);
    bool ValidateSequenceInt(string key, string value);
    bool ValidateFile(string key, string value, out string validFile);
    bool ValidateDirectory(string key, string value, out string validDir);
    bool ValidateDirectoryList(string key, string value, out string validDirList);
}
