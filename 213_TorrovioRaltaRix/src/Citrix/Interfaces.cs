/*
 * Contracts for the Citrix connection side. It defines the connection type enum, a credential
 * lookup service, and listener interfaces that send CitrixMessageData and raise events carrying
 * received messages, split into server and client variants. It also holds the text match service
 * and the TextMatchStyle values that DismissalSpecification.TitleMatchStyle takes.
 */
using System;
using System.Globalization;
using System.Windows.Forms;
using Torrovio.Shared;

namespace Torrovio.RaltaRix.Citrix
{
    /// <summary>
    /// The type of connection being made to Citrix.
    /// </summary>
    public enum CitrixConnectionType
    {
        /// <summary>
        /// The members take implicit values from 0 in declaration order, so StoreFront is 0 and
        /// StorefrontServerManaged is 7. Inserting a member in the middle renumbers every member
        /// after it.
        /// </summary>
        StoreFront,
        WebInterface,
        Unknown,
        MetaFrame,
        ICA_File,
        CitrixUpgrader,
        StorefrontDirect,
        StorefrontServerManaged
    }

    /// <summary>
    /// A service that will provide references to credentials that a Citrix context can reuse while discovering the server.
    /// </summary>
    public interface ICitrixCredentialManager
    {
        /// <summary>
        /// Checks the credentials hosted by the credential manager to determine whether to show the Citrix login dialog or not.
        /// </summary>
        /// <param name="contextName">The Citrix context name.</param>
        /// <param name="data">The data used to lookup cached Citrix credentials.</param>
        void CheckCitrixCredentials(string contextName, CitrixContextData data);

        /// <summary>
        /// Gets the credentials for this Citrix context, if available.
        /// </summary>
        /// <param name="contextName">The Citrix context name.</param>
        /// <param name="userName">The value for the user name.</param>
        /// <param name="password">The value for the password.</param>
        /// <param name="domain">The value for the domain.</param>
        /// <returns>True if the credentials for the Citrix context could be found. Otherwise, returns false.</returns>
        bool GetCitrixCredentials(string contextName, out string userName, out string password, out string domain);
    }

    /// <summary>
    /// Communication events between a dispatcher and broker.
    /// </summary>
    public interface ICitrixListener
    {
        event EventHandler<CitrixMessageEventArgs> ContextRequestReceived;
        event EventHandler<CitrixMessageEventArgs> ContextResponseReceived;
        event EventHandler<CitrixMessageEventArgs> ShutdownRequestReceived;
        event EventHandler AdapterClosed;

        bool ReceivingMessage { get; set; }
        ISyncEvent MessageChunkReceived { get; set; }

        CitrixContextData ContextData { get; }
        string ProjectPath { get; set; }
        bool IsClient { get; }
        bool IsAlive { get; }
        bool IsConnected { get; }
        /// <summary>
        /// Initialize receives the context data and a service provider. Start, Stop, SendMessage
        /// and SendPingRequest all report their outcome as a bool.
        /// </summary>
        void Initialize(CitrixContextData data, IServiceProvider provider);
        bool Start();
        bool Stop(bool force);
        bool SendMessage(CitrixMessageData citrixMessageData);

        /// <summary>
        /// Sends a ping request to inform the other party that this instance is still responsive.
        /// </summary>
        /// <returns>True if the message could be sent; otherwise, false.</returns>
        bool SendPingRequest();
    }

    /// <summary>
    /// IServerListener adds nothing to ICitrixListener. It only gives the server role its own type,
    /// which can be registered or requested apart from IClientListener.
    /// </summary>
    public interface IServerListener : ICitrixListener
    {
    }

    public interface IClientListener :ICitrixListener
    {
        /// <summary>
        /// Only the client listener exposes CitrixRuntimeReady and a handler for driver-connect
        /// window messages.
        /// </summary>
        ISyncEvent CitrixRuntimeReady { get; set; }
        void HandleDriverConnectMsg(Message message);
    }

    public interface ITextMatchService
    {
        /// <summary>
        /// The two overloads differ only in the trailing trimSpaces flag.
        /// </summary>
        bool IsMatch(TextMatchStyle style, string text, string rule, bool ignoreCase, CultureInfo info, bool throwException);
        bool IsMatch(TextMatchStyle style, string text, string rule, bool ignoreCase, CultureInfo info, bool throwException, bool trimSpaces);
    }

    /// <summary>
    /// The values are implicit, running from Simple = 0 to IsNotWildcard = 11. For the first four
    /// styles the negation is the value plus 6 (Contains 1, DoesNotContain 7). Wildcard 4 pairs
    /// with IsNotWildcard 11 and Regex 5 with IsNotRegex 10, so no single offset maps every style
    /// to its negation.
    /// </summary>
    public enum TextMatchStyle
    {
        Simple,
        Contains,
        StartsWith,
        EndsWith,
        Wildcard,
        Regex,
        IsNotSimple,
        DoesNotContain,
        DoesNotStartWith,
        DoesNotEndWith,
        IsNotRegex,
        IsNotWildcard
    }
}
