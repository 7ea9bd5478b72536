using System;
using Microsoft.Office.Interop.Outlook;

namespace RaltaRix.Office;

/// <summary>
/// Helpers shared by the Microsoft Office components.
/// </summary>
public static class OfficeHelper
{
    /// <summary>
    /// Finds an Outlook folder by its path, sub-folders separated by the \ character ("Inbox\Orders").
    /// The first name is looked up among the stores of the session, then among the folders of each store
    /// (so "Inbox" finds the Inbox of the mailbox). Names compare without case.
    /// </summary>
    /// <returns>The folder, or null when a name of the path is not found.</returns>
    public static MAPIFolder GetMAPIFolder(NameSpace session, string folderPath)
    {
        if (session == null || string.IsNullOrWhiteSpace(folderPath))
            return null;

        string[] names = folderPath.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
        if (names.Length == 0)
            return null;

        MAPIFolder folder = FindFolder(session.Folders, names[0]);
        if (folder == null)
        {
            foreach (MAPIFolder store in session.Folders)
            {
                folder = FindFolder(store.Folders, names[0]);
                if (folder != null)
                    break;
            }
        }

        for (int i = 1; i < names.Length && folder != null; i++)
            folder = FindFolder(folder.Folders, names[i]);

        return folder;
    }

    private static MAPIFolder FindFolder(Folders folders, string name)
    {
        if (folders == null)
            return null;

        foreach (MAPIFolder folder in folders)
        {
            if (string.Equals(folder.Name, name.Trim(), StringComparison.OrdinalIgnoreCase))
                return folder;
        }
        return null;
    }
}
