/*
 * Runtime context that also exchanges numbered messages. SendMessage sends with a transaction id,
 * SendMessageResponse returns a reply through an out parameter, and MessageReceived reports
 * incoming messages.
 */
using System;
using System.Windows.Forms;
using RaltaRix.Serialization;
using System.Runtime.Serialization;
using VeracodeAttributes;

namespace RaltaRix.Runtime
{
    #region IRemoteContext

    public interface IRemoteContext : IRuntimeContext, IDeserializationCallback, IPostDeserialization, IPostInitialization
    {
        bool SendMessage(int message, int transactionId, object param);
        bool SendMessageResponse(int message, object param, out object response);
        event ReceiveHandler MessageReceived;

    }

    #endregion

    #region IWindowsMessageQueue

    public interface IWindowsMessageQueue
    {
        IntPtr hWnd { get; }
        event ReceiveHandler MessageReceived;
    }

    #endregion

    #region ReceiveHandler

    /// <summary>
    /// The Windows Forms Message is passed by ref, so a handler can change it in place; the handler
    /// also returns a bool.
    /// </summary>
    public delegate bool ReceiveHandler(IRuntimeContext context, ref Message m);

    #endregion
}
