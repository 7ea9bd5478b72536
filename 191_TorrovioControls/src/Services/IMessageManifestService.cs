/*
 * Looks up predefined messages by code together with messageInput strings, and either shows them
 * or returns their parts.
 */
using System.Windows.Forms;

namespace Torrovio.Controls.Services;

public interface IMessageManifestService
{
    DialogResult ShowMessage(string code, params string[] messageInput);

    DialogResult ShowMessage(MessageDetails messageDetails);

    void GetMessage(
        string code,
        out string message,
        out string caption,
        out MessageBoxButtons messageBoxButtons,
        out MessageBoxDefaultButton messageBoxDefaultButton,
        out MessageBoxIcon messageBoxIcon,
        params string[] messageInput);

    /// <summary>
    /// GetMessageDetails returns the same type that ShowMessage accepts, so a message can be
    /// fetched, inspected and shown later.
    /// </summary>
    MessageDetails GetMessageDetails(string code, params string[] messageInput);
}
