/*
 * Offers robotics server operations as an injectable singleton by forwarding each call unchanged
 * to the static RoboticsApiHelper. The operations are reading a class's fields and the fields
 * endpoint (with or without explicit credentials), formatting a label as a property name, fetching
 * the robot profile and sending a heartbeat. The class holds no state and adds no checks, so its
 * results, out values and failure behaviour are exactly those of the helper.
 */
using Torrovio.Core.Services;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Configuration;
using Torrovio.Shared;
using RaltaRix.Interactions;
using RaltaRix.Interactions.Robotics;
using RaltaRix.Server;
using RaltaRix.Server.Clients;
using RaltaRix.Server.Configuration;
using RaltaRix.Utils.Extensions;
using System.Diagnostics.CodeAnalysis;
using RaltaRix;
using System.Collections.Generic;
using Torrovio.RaltaRix.Services;
using System.Security;

namespace Torrovio.RobotManager.Services
{
    /// <summary>
    /// Service class that performs Robotics related oprtations with server like getting BotRunProfile,  sending Heartbeat etc
    /// </summary>
    [ExcludeFromCodeCoverage]
    [Service(typeof(IRoboticsApiService), ServiceType.Singleton, SupportedContainers = Constants.DEV | Constants.RUNTIME)]
    public class RoboticsApiService : IRoboticsApiService
    {
        #region Methods

        /// <summary>
        /// Calls the method under the hood to fetch the fields of a class from server
        /// </summary>
        /// <param name="baseUrl">Base URL with which get fields service was registered with</param>
        /// <param name="className">ClassName whose fields are to be fetched</param>
        /// <param name="fields">List of class field's containing label, type and uri</param>
        /// <param name="error">If false, contains error message otherwise null</param>
        /// <returns>True if successfully can get fields otherwise false</returns>
        public bool GetFields(string baseUrl, string className, out List<ClassField> fields, out string error)
        {
            // Returns the helper's result unchanged; fields and error are filled by the helper
            // alone.
            return RoboticsApiHelper.GetFields(baseUrl, className, out fields, out error);
        }

        /// <summary>
        /// Overload: Calls the method with provided credentials under the hood to fetch the fields of a class from server
        /// </summary>
        /// <param name="baseUrl">Base URL with which get fields service was registered with</param>
        /// <param name="userName">User name to authenticate with server</param>
        /// <param name="password">Password to authenticate with server</param>
        /// <param name="className">ClassName whose fields are to be fetched</param>
        /// <param name="fields">List of class field's containing label, type and uri</param>
        /// <param name="error">If false, contains error message otherwise null</param>
        /// <returns>True if successfully can get fields otherwise false</returns>
        public bool GetFields(string baseUrl, SecureString userName, SecureString password, string className, out List<ClassField> fields, out string error)
        {
            // Passes the supplied SecureString credentials through to the helper unread; this
            // class never opens them.
            return RoboticsApiHelper.GetFields(baseUrl,userName, password, className, out fields, out error);
        }

        /// <summary>
        /// Gets End Point for fields service on the basis of provided base URL
        /// </summary>
        /// <returns>string GetFields End Point</returns>       
        public string GetFieldsEndpoint(string baseUrl)
        {
            // No validation happens here, so a null or empty baseUrl reaches the helper as given.
            return RoboticsApiHelper.GetFieldsEndpoint(baseUrl);
        }

        /// <summary>
        /// Gets End Point for fields service on the basis of provided base URL
        /// </summary>
        /// <returns>string GetFields End Point</returns>       
        public string GetFieldsEndpoint(string baseUrl, SecureString userName, SecureString password)
        {
            // Credential overload of the endpoint lookup. Like every method here it adds no
            // caching, so each call goes to the helper.
            return RoboticsApiHelper.GetFieldsEndpoint(baseUrl, userName, password);
        }

        /// <summary>
        /// returns formatted property name
        /// </summary>  
        /// <param name="label">The Label of the class</param>
        /// <returns>formatted property name</returns>
        public string FormatLabelAsPropertyName(string label)
        {
            // Whatever the helper returns for the label is returned as is, with no checks or
            // caching here.
            return RoboticsApiHelper.FormatLabelAsPropertyName(label);
        }

        /// <summary>
        /// Gets the robot profile from the server.
        /// </summary>        
        public RobotInfo GetRobotProfileRda(string baseUrl, HttpConfiguration httpConfig)
        {
            // httpConfig is forwarded without change, and the RobotInfo returned here is the type
            // SendHeartbeatRda takes as its first argument.
            return RoboticsApiHelper.GetRobotProfileRda(baseUrl, httpConfig);
        }

        /// <summary>
        /// Sends heartbeat for a given robot.
        /// </summary>        
        public bool SendHeartbeatRda(RobotInfo robotInfo, string baseUrl, HttpConfiguration httpConfig, bool waitForAutomations, out string command)
        {
            // command receives whatever the helper writes, and waitForAutomations is forwarded as
            // given.
            return RoboticsApiHelper.SendHeartbeatRda(robotInfo, baseUrl, httpConfig, waitForAutomations, out command);
        }
        #endregion

    }
}
