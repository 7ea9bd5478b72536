/*
 * Registers this service operator and its robots with the Robot Manager server. It authenticates
 * with the registration operator type, loads the endpoint catalog into the shared Endpoints cache
 * when needed, builds the robot list and posts it to the register endpoint. Building the list also
 * fills the robot mapper with the operator ID to index pairs that multi-robot starts rely on
 * later. RegistrationRequest is kept only when the server accepts it, and the heartbeat service
 * reads it afterwards, so RegisterAsync must succeed before the heartbeat starts.
 */
using Torrovio.Authentication;
using Torrovio.Authentication.Configurations;
using Torrovio.Authentication.Services;
using Torrovio.RpaService.Common;
using Torrovio.RpaService.Service.Client;
using Torrovio.Shared;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Torrovio.RpaService.Service.Services
{
    public class RegistrationService : IRegistrationService
    {
        private readonly IAuthenticationOptionsService mAuthOptionsService;
        private readonly IRobotMapperService mRobotMapperService;

        /// <summary>
        /// Inejected authentication options service.
        /// Initializes a new instance of the <see cref="RegistrationService" /> class.
        /// </summary>
        public RegistrationService(IAuthenticationOptionsService authOptionsService, IRobotMapperService robotMapperService)
        {
            mAuthOptionsService = authOptionsService;
            mRobotMapperService = robotMapperService;
        }

        /// <summary>
        /// Null until a registration succeeds; a later failed attempt keeps the previous value.
        /// </summary>
        public RegistrationRequest RegistrationRequest { get; private set; }

        /// <summary>
        /// Registers the service in Torrovio Server.
        /// </summary>
        /// <returns></returns>
        public async Task<bool> RegisterAsync()
        {
            try
            {
                // A null result means no token could be obtained; nothing is sent and false is
                // returned.
                AuthenticationOptions authOptions = await mAuthOptionsService.GetAuthenticationTokenAsync(AppSettings.AuthenticationType, OperatorType.Registration);

                // Check to see if the token is missing/ null
                if (authOptions == null)
                {
                    return false;
                }

                #region Registration

                NetworkClient client = RpaServiceProgram.ServiceContainer.GetInstance<NetworkClient>();

                Loggers.Info($"Registering the service for operator id '{AppSettings.RpaServiceOperator}'.");

                // Get the Robot Manager endpoints
                await GetEndpointsAsync(client);

                // Construct registration payload
                RegistrationRequest request = new RegistrationRequest
                {
                    ServiceOperatorId = AppSettings.RpaServiceOperator,
                    SecurePassword = AppSettings.GenerateRobotPassword(),
                    DeviceFullName = GetDeviceFullName(),
                };

                List<AssociatedRobot> associatedRobots = new List<AssociatedRobot>();
                // With more than one robot, IDs are numbered from 1 and mapped to their index:
                // RobotName "Bot" with MaxRobots 3 gives Bot_1, Bot_2 and Bot_3 at indices 1 to 3.
                // A single robot uses RobotName unchanged and gets no mapping, which single-robot
                // starts do not look up.
                if (AppSettings.MaxRobots > 1)
                {
                    for (int i = 1; i <= AppSettings.MaxRobots; i++)
                    {
                        string robotOperatorId = $"{AppSettings.RobotName}_{i}";
                        associatedRobots.Add(new AssociatedRobot { RobotId = robotOperatorId });
                        // Mapping happens before the post, so the entries remain even if
                        // registration then fails.
                        mRobotMapperService.MapOperatorIdToRobotIndex(robotOperatorId, i);
                        Loggers.Info($"Registering robot Operator ID '{robotOperatorId}', Robot Index '{i}'.");
                    }
                }
                else
                {
                    associatedRobots.Add(new AssociatedRobot { RobotId = AppSettings.RobotName });
                    Loggers.Info($"Registering robot Operator ID '{AppSettings.RobotName}'.");
                }

                request.AssociatedRobots = associatedRobots.ToArray();

                // Get the endpoint for register from cache
                if (!Endpoints.Cache.TryGetValue("register", out Endpoint registerEndpoint))
                {
                    // Also reached when retrieval failed or is unsupported and the cache holds no
                    // register entry; the catch turns this into a false result.
                    throw new ApplicationException("Endpoint for 'register' is not available in endpoints cache.");
                }

                string endpoint = registerEndpoint.UrlEndpoint + "?type=serviceoperator";
                string url = NetworkClient.UrlCombine(AppSettings.RobotManagerBaseUrl, endpoint);

                // Send the POST request
                HttpResponseMessage response = await client.PostAsync(url, request);
                object statusCode = response.StatusCode;

                // Get response content
                string responseData = await response.Content.ReadAsStringAsync();
                Loggers.Info($"Registration Response received. Status code: '{statusCode}'. Message: '{responseData}'.");

                // Only a success status stores the request for later heartbeats.
                if (response.IsSuccessStatusCode)
                {
                    RegistrationRequest = request;
                }

                return response.IsSuccessStatusCode;
                #endregion
            }
            catch (Exception e)
            {
                Loggers.Error($"Error registering service for operator id '{AppSettings.RpaServiceOperator}'.", e);
                return false;
            }
        }

        /// <summary>
        /// Fetches the endpoint catalog once. It returns early when the cache already has entries
        /// or the server is known to lack retrieval, and it never throws, logging any exception
        /// instead.
        /// </summary>
        private async Task GetEndpointsAsync(NetworkClient client)
        {
            if (Endpoints.Cache.Count > 0 || AppSettings.NoSupportForEndpointsAvailable)
            {
                return;
            }

            Loggers.Info("Getting endpoints for Robot...");

            try
            {
                // Basic authentication uses the robotics path, and other types try the SSO path
                // first; any non-success status then retries the robotics path.
                string endpoint = AppSettings.AuthenticationType == AuthenticationType.Basic ? "/api/robotics/v1/RM/details" : "/api/roboticsSSO/v1/RM/details";
                string url = NetworkClient.UrlCombine(AppSettings.RobotManagerBaseUrl, endpoint);

                HttpResponseMessage response = await client.GetAsync(url);
                if (!response.IsSuccessStatusCode)
                {
                    // Try the alternative endpoint if the primary one failed
                    string alternativeEndpoint = "/api/robotics/v1/RM/details";
                    Loggers.Debug($"Primary endpoint failed with status {response.StatusCode}. Trying fallback endpoint: {alternativeEndpoint}");
                    endpoint = alternativeEndpoint;
                    url = NetworkClient.UrlCombine(AppSettings.RobotManagerBaseUrl, endpoint);
                    response = await client.GetAsync(url);
                    if (!response.IsSuccessStatusCode)
                    {
                        if (response.StatusCode == HttpStatusCode.NotFound)
                        {
                            // Remembered so later calls skip retrieval; other failure statuses set
                            // nothing, so the next call tries again.
                            AppSettings.NoSupportForEndpointsAvailable = true;
                            Loggers.Debug("This server does not support endpoints retrieval feature. Falling back to old endpoints...");
                            return;
                        }
                        else
                        {
                            Loggers.Debug($"Fallback endpoint also failed. Status code: {response.StatusCode}. Falling back to old endpoints...");
                            return;
                        }
                    }
                }

                string responseContent = await response.Content.ReadAsStringAsync();
                EndpointCollection endpoints = Newtonsoft.Json.JsonConvert.DeserializeObject<EndpointCollection>(responseContent);
                foreach (Endpoint ep in endpoints.Endpoints)
                {
                    // Entries are keyed by name, so a repeated name keeps the last one.
                    Endpoints.Cache[ep.Name] = ep;
                }

                Loggers.Info($"Get endpoints succeeded using '{endpoint}'. This server supports endpoint retrieval. All further calls will use this endpoint.");

            }
            catch (Exception e)
            {
                Loggers.Error($"Exception thrown while getting endpoints.", e);
            }
        }

        /// <summary>
        /// Tries the DNS host entry name, then the machine name, and returns an empty string only
        /// if both throw.
        /// </summary>
        private static string GetDeviceFullName()
        {
            try
            {
                string hn = Dns.GetHostName();
                return Dns.GetHostEntry(hn).HostName;
            }
            catch (Exception e)
            {
                Loggers.Error("Exception thrown while getting device fully qualified domain name.", e);
            }

            try
            {
                return Environment.MachineName;
            }
            catch (Exception e)
            {
                Loggers.Error("Exception thrown while getting device local machine name.", e);
                return string.Empty;
            }
        }
    }
}
