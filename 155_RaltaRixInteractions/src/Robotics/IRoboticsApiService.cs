/*
 * Declares the client calls a robot makes to the server: fetching the field list of a class,
 * building the fields endpoint URL, reading the robot profile and sending heartbeats. GetFields
 * reports its outcome through a bool result and an out error string. The overloads that take
 * credentials accept them as SecureString. GetRobotProfileRda yields the RobotInfo that
 * SendHeartbeatRda later takes back.
 */
using RaltaRix.Server.Clients;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using System.Collections.Generic;
using System.Security;

namespace RaltaRix.Interactions.Robotics
{
    public interface IRoboticsApiService
    {
        /// <summary>
        /// Returns the list of fields for the specified class if the web service call succeeds.
        /// </summary>
        /// <param name="baseUrl">The base URL for the server.</param>
        /// <param name="className">The server actual class name.</param>
        /// <param name="fields">The list of fields retrieved.</param>
        /// <param name="error">The error, if any</param>
        /// <returns>True if the method succeeds; otherwise, false.</returns>
        bool GetFields(string baseUrl, string className, out List<ClassField> fields, out string error);

        /// <summary>
        /// Returns the list of fields for the specified class if the web service call succeeds.
        /// </summary>
        /// <param name="baseUrl">The base URL for the server.</param>
        /// <param name="userName">The optional user name we use to access the server.</param>
        /// <param name="password">The optional password to use to access the server.</param>
        /// <param name="className">The server actual class name.</param>
        /// <param name="fields">The list of fields retrieved.</param>
        /// <param name="error">The error, if any</param>
        /// <returns>True if the method succeeds; otherwise, false.</returns>
        bool GetFields(string baseUrl, SecureString userName, SecureString password, string className, out List<ClassField> fields, out string error);

        /// <summary>
        /// Returns the endpoint used to retrieve fields for classes
        /// </summary>
        /// <param name="baseUrl">The base URL for the server.</param>
        /// <returns>The URL</returns>
        string GetFieldsEndpoint(string baseUrl);

        /// <summary>
        /// Returns the endpoint used to retrieve fields for classes
        /// </summary>
        /// <param name="baseUrl">The base URL for the server.</param>
        /// <param name="userName">The optional user name we use to access the server.</param>
        /// <param name="password">The optional password to use to access the server.</param>
        /// <returns>The URL</returns>
        string GetFieldsEndpoint(string baseUrl, SecureString userName, SecureString password);

        /// <summary>
        /// Converts a display label into a string in property-name form.
        /// </summary>
        string FormatLabelAsPropertyName(string label);

        /// <summary>
        /// Reads the robot profile from the server at baseUrl, with httpConfig governing the
        /// request, and returns it as a RobotInfo whose intervals and thresholds are parsed as
        /// shown in that class.
        /// </summary>
        RobotInfo GetRobotProfileRda(string baseUrl, HttpConfiguration httpConfig);

        /// <summary>
        /// Sends a heartbeat for robotInfo and reports the outcome as a bool. command is an out
        /// string set by the call, and waitForAutomations travels with the request.
        /// </summary>
        bool SendHeartbeatRda(RobotInfo robotInfo, string baseUrl, HttpConfiguration httpConfig, bool waitForAutomations, out string command);
        
    }
}
