/*
 * Manages credentials keyed by an application key: adding and removing applications, changing the
 * domain, user name or password, clearing passwords, and saving the file. Each operation comes in
 * two forms, one returning void and one returning a bool with an out Message.
 */
namespace Torrovio.Controls.Services;

public interface ILegacyAsoManagerService
{
    void AddApplication(
        string applicationKey,
        string domain,
        string userName,
        string password);

    bool AddApplication(
        string applicationKey,
        string domain,
        string userName,
        string password,
        out string Message);

    /// <summary>
    /// This form also takes a group and a category for the application being added.
    /// </summary>
    void AddApplication(
        string applicationKey,
        string domain,
        string userName,
        string password,
        string group,
        string category);

    bool AddApplication(
        string applicationKey,
        string domain,
        string userName,
        string password,
        string group,
        string category,
        out string Message);

    void ClearPasswords();

    bool ClearPasswords(out string Message);

    void RemoveApplication(
        string applicationKey);

    bool RemoveApplication(
        string applicationKey,
        out string Message);

    void SaveAsoFile();

    bool SaveAsoFile(out string Message);

    void SetCredentials(
        string applicationKey,
        string domain,
        string userName,
        string password);

    bool SetCredentials(
        string applicationKey,
        string domain,
        string userName,
        string password,
        out string Message);

    /// <summary>
    /// The domain, user name and password can each be set on their own by application key, or all
    /// three at once through SetCredentials.
    /// </summary>
    void SetDomain(
        string applicationKey,
        string domain);

    bool SetDomain(
        string applicationKey,
        string domain,
        out string Message);

    void SetUserName(
        string applicationKey,
        string userName);

    bool SetUserName(
        string applicationKey,
        string userName,
        out string Message);

    void SetPassword(
        string applicationKey,
        string password);

    bool SetPassword(
        string applicationKey,
        string password,
        out string Message);
}
