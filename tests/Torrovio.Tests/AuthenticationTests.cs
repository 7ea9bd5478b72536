using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Microsoft.IdentityModel.Tokens;
using RaltaRix.Server;
using RaltaRix.Server.Client.Services;
using RaltaRix.Server.Configuration;
using Torrovio.Authentication.Configurations;
using Torrovio.Authentication.Configurations.Models;
using Torrovio.Authentication.RefreshStrategy;
using Torrovio.Authentication.Services;
using Torrovio.Authentication.TokenProviders;
using Torrovio.Authentication.Tokens;
using Torrovio.RaltaRix.Configuration;
using Torrovio.Shared;
using Torrovio.Shared.DependencyInjection;
using Xunit;
using AuthenticationType = Torrovio.Authentication.Configurations.AuthenticationType;
using ServerAuthenticationType = RaltaRix.Server.Configuration.AuthenticationType;

namespace Torrovio.Tests
{
    public class AuthenticationTests : IDisposable
    {
        /// <summary>
        /// A plain stand-in for the servers the sign-in talks to: answers each path with the JSON
        /// the test gives and records the form bodies posted.
        /// </summary>
        private sealed class StandInServer : IDisposable
        {
            private readonly HttpListener mListener = new();
            public readonly Dictionary<string, Func<HttpListenerRequest, string>> Routes = new();
            public readonly List<(string Path, NameValueCollection Form)> Posts = new();
            public string Url { get; }

            public StandInServer()
            {
                Url = $"http://localhost:{FreePort()}";
                mListener.Prefixes.Add(Url + "/");
                mListener.Start();
                Task.Run(Serve);
            }

            private async Task Serve()
            {
                while (mListener.IsListening)
                {
                    HttpListenerContext ctx;
                    try { ctx = await mListener.GetContextAsync(); } catch { return; }
                    string path = ctx.Request.Url.AbsolutePath;
                    if (ctx.Request.HttpMethod == "POST")
                    {
                        using var reader = new StreamReader(ctx.Request.InputStream);
                        lock (Posts) Posts.Add((path, HttpUtility.ParseQueryString(reader.ReadToEnd())));
                    }
                    string body = Routes.TryGetValue(path, out var route) ? route(ctx.Request) : null;
                    ctx.Response.StatusCode = body == null ? 404 : 200;
                    byte[] bytes = Encoding.UTF8.GetBytes(body ?? string.Empty);
                    ctx.Response.ContentType = "application/json";
                    ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    ctx.Response.Close();
                }
            }

            public void Dispose() => mListener.Close();
        }

        private const string TokenPath = "/PRRestService/oauth2/v1/token";

        private readonly DIContainer mContainer = new();

        private static int FreePort()
        {
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            int port = ((IPEndPoint)socket.LocalEndpoint).Port;
            socket.Stop();
            return port;
        }

        /// <summary>
        /// The "browser" signs in at once and follows the redirect with a code and the state it was given.
        /// </summary>
        private sealed class SignedInBrowserPkce : OidcPkceTokenService
        {
            public string Challenge;

            public SignedInBrowserPkce(ILogger logger, Torrovio.Authentication.Contracts.IHttpClientFactory factory, string redirect) : base(logger, factory)
            {
                OpenBrowser = url =>
                {
                    var query = HttpUtility.ParseQueryString(new Uri(url).Query);
                    Challenge = query["code_challenge"];
                    Task.Run(() => new HttpClient().GetAsync($"{redirect}?code=c0de&state={query["state"]}"));
                };
            }
        }

        public AuthenticationTests()
        {
            mContainer.RegisterCoreServices();
            mContainer.ResolveDependencies();
            new AuthenticationRegistrationService().LoadContainerServices(mContainer);
        }

        public void Dispose() => mContainer.Dispose();

        private static SecureString Secure(string text)
        {
            var s = new SecureString();
            foreach (char c in text) s.AppendChar(c);
            return s;
        }

        private static string Plain(SecureString s) => new NetworkCredential(string.Empty, s).Password;

        [Fact]
        public void StsSamlAssertionIsExchangedForATorrovioTokenThatThenCountsAsValid()
        {
            using var server = new StandInServer();
            server.Routes[TokenPath] = _ => "{\"access_token\":\"abc\",\"token_type\":\"bearer\",\"expires_in\":3600}";
            var options = mContainer.GetInstance<IAuthenticationOptionsService>();
            options.SetConfiguration(AuthenticationType.Idp, OperatorType.Regular, new IdpConfiguration
            {
                ProviderType = IdpProvider.Sts,
                ProviderTechnology = IdpTechnology.WsTrust13,
                ServerUrl = server.Url,
                ServerProxy = new Uri("none", UriKind.Relative),
                ClientId = "client",
                ClientSecret = "secret",
                GrantType = "urn:ietf:params:oauth:grant-type:saml2-bearer",
                Assertion = "PHNhbWw+"
            });

            AuthenticationOptions result = options.GetAuthenticationToken(AuthenticationType.Idp, OperatorType.Regular);

            Assert.True(result.UseToken);
            Assert.Equal("abc", Plain(result.Token.AccessToken));
            Assert.Same(result, options.AuthenticationOptions);
            Assert.False(options.IsTokenExpired());
            var form = Assert.Single(server.Posts).Form;
            Assert.Equal("urn:ietf:params:oauth:grant-type:saml2-bearer", form["grant_type"]);
            Assert.Equal("PHNhbWw+", form["assertion"]);
            Assert.Equal("client", form["client_id"]);

            // Another operator has no configuration: the failure gives null and clears the options.
            Assert.Null(options.GetAuthenticationToken(AuthenticationType.Idp, OperatorType.RpaService));
            Assert.Null(options.AuthenticationOptions);
        }

        [Fact]
        public void BasicNeedsUserAndPasswordKerberosOnlyTheUserAndNeitherExpires()
        {
            var options = mContainer.GetInstance<IAuthenticationOptionsService>();
            options.SetConfiguration(AuthenticationType.Basic, OperatorType.Regular, new BasicConfiguration { UserName = Secure("bob") });
            Assert.Null(options.GetAuthenticationToken(AuthenticationType.Basic, OperatorType.Regular));

            options.SetConfiguration(AuthenticationType.Basic, OperatorType.Regular, new BasicConfiguration { UserName = Secure("bob"), Password = Secure("pw") });
            var basic = options.GetAuthenticationToken(AuthenticationType.Basic, OperatorType.Regular);
            Assert.False(basic.UseToken);
            Assert.Equal("pw", Plain(basic.Password));

            options.SetConfiguration(AuthenticationType.Kerberos, OperatorType.Registration, new BasicConfiguration { UserName = Secure("bob") });
            var kerberos = options.GetAuthenticationToken(AuthenticationType.Kerberos, OperatorType.Registration);
            Assert.Equal("bob", Plain(kerberos.Username));
            Assert.Null(kerberos.Password);

            // A configuration of the wrong kind for its type is refused.
            options.SetConfiguration(AuthenticationType.Idp, OperatorType.Regular, new BasicConfiguration { UserName = Secure("bob") });
            Assert.Null(options.GetAuthenticationToken(AuthenticationType.Idp, OperatorType.Regular));
        }

        [Fact]
        public void ProviderIsChosenByTheConfiguredIdpProvider()
        {
            var resolver = mContainer.GetInstance<ITokenProviderResolver>();
            ITokenProvider For(IdpProvider provider) => resolver.GetProvider(AuthenticationType.Idp, new IdpConfiguration { ProviderType = provider });

            Assert.IsType<TorrovioOAuth2TokenProvider>(For(IdpProvider.Sts));
            Assert.IsType<TorrovioOAuth2TokenProvider>(For(IdpProvider.TorrovioOAuth2));
            Assert.IsType<MicrosoftEntraIdTokenProvider>(For(IdpProvider.EntraId));
            Assert.IsType<CommonOidcTokenProvider>(For(IdpProvider.Common));
            Assert.IsType<RobotManagerTokenProvider>(resolver.GetProvider(AuthenticationType.Idp, new UnattendedRobotConfiguration { ProviderType = IdpProvider.RobotManager }));
            Assert.Throws<NotSupportedException>(() => resolver.GetProvider(AuthenticationType.Basic, new IdpConfiguration()));
        }

        [Fact]
        public void CommonOidcSignInRunsThroughTheBrowserAndExchangesTheAccessToken()
        {
            using var server = new StandInServer();
            string redirect = $"http://localhost:{FreePort()}/callback/";
                        string idpAccessToken = new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken(new JwtHeader(), new JwtPayload { { "torrovio_oauth2_client_id", "cid" }, { "torrovio_oauth2_client_secret", "csecret" } }));
            server.Routes["/api/RMAuthentication/v1/idp/clientdetails"] = _ =>
                $"{{\"clientId\":\"app\",\"issuerUri\":\"{server.Url}/idp\",\"redirectUri\":\"{redirect}\",\"scope\":\"openid  profile\"}}";
            server.Routes["/idp/.well-known/openid-configuration"] = _ =>
                $"{{\"authorization_endpoint\":\"{server.Url}/idp/authorize\",\"token_endpoint\":\"{server.Url}/idp/token\"}}";
            server.Routes["/idp/token"] = _ => $"{{\"access_token\":\"{idpAccessToken}\",\"refresh_token\":\"r1\",\"expires_in\":3600}}";
            server.Routes[TokenPath] = _ => "{\"access_token\":\"torrovio\",\"expires_in\":600}";

            var pkce = new SignedInBrowserPkce(mContainer.GetInstance<ILogger>(), mContainer.GetInstance<Torrovio.Authentication.Contracts.IHttpClientFactory>(), redirect);
            var provider = new CommonOidcTokenProvider(mContainer.GetInstance<ILogger>(), mContainer.GetInstance<ITokenProviderResolver>(),
                mContainer.GetInstance<IRobotManagerIdpMetadataService>(), pkce);

            var token = provider.GetTokenAsync(new IdpConfiguration { ProviderType = IdpProvider.Common, ServerUrl = server.Url }).Result;

            Assert.Equal("torrovio", Plain(token.AccessToken));
            Assert.True(provider.IsTokenValid(token));
            var codeForm = server.Posts.Find(p => p.Path == "/idp/token").Form;
            Assert.Equal("c0de", codeForm["code"]);
            using (var sha = SHA256.Create())
            {
                string expected = Convert.ToBase64String(sha.ComputeHash(Encoding.ASCII.GetBytes(codeForm["code_verifier"]))).TrimEnd('=').Replace('+', '-').Replace('/', '_');
                Assert.Equal(expected, pkce.Challenge);
            }
            var exchange = server.Posts.Find(p => p.Path == TokenPath).Form;
            Assert.Equal("cid", exchange["client_id"]);
            Assert.Equal("urn:ietf:params:oauth:grant-type:jwt-bearer", exchange["grant_type"]);
            Assert.Equal(idpAccessToken, exchange["assertion"]);
        }

        [Fact]
        public void CommonOidcRefreshGoesToTheIssuerTheSignInUsed()
        {
            using var server = new StandInServer();
            string redirect = $"http://localhost:{FreePort()}/callback/";
            string idpAccessToken = new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken(new JwtHeader(), new JwtPayload { { "torrovio_oauth2_client_id", "cid" }, { "torrovio_oauth2_client_secret", "csecret" } }));
            server.Routes["/api/RMAuthentication/v1/idp/clientdetails"] = _ =>
                $"{{\"clientId\":\"app\",\"issuerUri\":\"{server.Url}/idp\",\"redirectUri\":\"{redirect}\",\"scope\":\"openid\"}}";
            server.Routes["/idp/.well-known/openid-configuration"] = _ =>
                $"{{\"authorization_endpoint\":\"{server.Url}/idp/authorize\",\"token_endpoint\":\"{server.Url}/idp/token\"}}";
            // an OIDC token that has run out: the next refresh renews it with its refresh token
            server.Routes["/idp/token"] = _ => $"{{\"access_token\":\"{idpAccessToken}\",\"refresh_token\":\"r1\",\"expires_in\":0}}";
            server.Routes[TokenPath] = _ => "{\"access_token\":\"torrovio\",\"expires_in\":600}";
            var provider = new CommonOidcTokenProvider(mContainer.GetInstance<ILogger>(), mContainer.GetInstance<ITokenProviderResolver>(),
                mContainer.GetInstance<IRobotManagerIdpMetadataService>(), new SignedInBrowserPkce(mContainer.GetInstance<ILogger>(), mContainer.GetInstance<Torrovio.Authentication.Contracts.IHttpClientFactory>(), redirect));
            var configuration = new IdpConfiguration { ProviderType = IdpProvider.Common, ServerUrl = server.Url };

            Assert.NotNull(provider.GetTokenAsync(configuration).Result);
            Assert.Equal("torrovio", Plain(provider.RefreshTokenAsync(configuration).Result.AccessToken));

            // no identity provider URL is configured: the refresh goes to the metadata's issuer, with no second sign-in
            var form = server.Posts.FindLast(p => p.Path == "/idp/token").Form;
            Assert.Equal(new[] { "refresh_token", "r1" }, new[] { form["grant_type"], form["refresh_token"] });
        }

        private sealed class Metadata : IRobotManagerIdpMetadataService
        {
            public int Calls;
            public Task<ClientDetailsResponseModel> GetIdpClientDetails(IdpConfiguration c) { Calls++; return Task.FromResult<ClientDetailsResponseModel>(null); }
        }

        [Fact]
        public void CommonOidcRefreshWithoutASignInRunsTheFullFlow()
        {
            var metadata = new Metadata();
            var provider = new CommonOidcTokenProvider(mContainer.GetInstance<ILogger>(), null, metadata, null);

            Assert.Null(provider.RefreshTokenAsync(new IdpConfiguration { ServerUrl = "http://localhost:1" }).Result);
            Assert.Equal(1, metadata.Calls);
            Assert.False(provider.IsTokenValid(new OidcToken()));
            Assert.Throws<ArgumentException>(() => provider.GetTokenAsync(new BasicConfiguration()).GetAwaiter().GetResult());
        }

        [Fact]
        public void TokenValidityKeepsASixtySecondMargin()
        {
            var oauth = mContainer.GetInstance<TorrovioOAuth2TokenProvider>();
            TorrovioOAuth2Token Expiring(int secs) => new() { AccessToken = Secure("x"), ExpirationTime = DateTime.UtcNow.AddSeconds(secs) };
            Assert.True(oauth.IsTokenValid(Expiring(120)));
            Assert.False(oauth.IsTokenValid(Expiring(30)));
            Assert.False(oauth.IsTokenValid(new TorrovioOAuth2Token { AccessToken = Secure("x") }));
            Assert.Throws<ArgumentException>(() => oauth.IsTokenValid(new RobotManagerToken()));

            var rm = mContainer.GetInstance<RobotManagerTokenProvider>();
            var jwt = mContainer.GetInstance<Torrovio.Authentication.Contracts.IJwtTokenService>();
            var key = new RsaSecurityKey(RSA.Create(2048));
            RobotManagerToken Jwt(int secs) => new() { AccessToken = Secure(jwt.CreateToken("robot-1", key, null, TimeSpan.FromSeconds(secs))) };
            Assert.True(rm.IsTokenValid(Jwt(600)));
            Assert.False(rm.IsTokenValid(Jwt(30)));
            Assert.False(rm.IsTokenValid(new RobotManagerToken()));
            Assert.Equal("robot-1", new JwtSecurityTokenHandler().ReadJwtToken(Plain(Jwt(600).AccessToken)).Subject);
        }

        private sealed class Strategy : ITokenRefreshStrategy
        {
            public int Refreshed;
            public int MaxRetryAttempts => 1;
            public bool CanRefreshToken() => true;
            public string RefreshToken() { Refreshed++; return "fresh"; }
        }

        private sealed class Resolver(ITokenRefreshStrategy strategy) : ITokenRefreshStrategyResolver
        {
            public ITokenRefreshStrategy Resolve() => strategy;
        }

        private sealed class Handler(ITokenRefreshStrategyResolver resolver, bool idp) : Torrovio.Authentication.RefreshStrategy.TokenHandler(resolver, null)
        {
            public override bool IsIdpEnabled => idp;
        }

        private sealed class Backend : HttpMessageHandler
        {
            public readonly List<string> Seen = new();
            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                Seen.Add(request.Headers.Authorization?.Parameter);
                var status = request.Headers.Authorization?.Parameter == "fresh" ? HttpStatusCode.OK : HttpStatusCode.Unauthorized;
                return Task.FromResult(new HttpResponseMessage(status));
            }
        }

        [Fact]
        public void UnauthorizedRequestIsRetriedOnceWithARefreshedTokenOnlyUnderIdp()
        {
            var strategy = new Strategy();
            var backend = new Backend();
            var client = new HttpClient(new Handler(new Resolver(strategy), true) { InnerHandler = backend });
            var request = new HttpRequestMessage(HttpMethod.Get, "http://localhost/x");
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", "old");

            Assert.Equal(HttpStatusCode.OK, client.SendAsync(request).Result.StatusCode);
            Assert.Equal(new[] { "old", "fresh" }, backend.Seen);

            var notIdp = new HttpClient(new Handler(new Resolver(strategy), false) { InnerHandler = new Backend() });
            Assert.Equal(HttpStatusCode.Unauthorized, notIdp.GetAsync("http://localhost/x").Result.StatusCode);
            var noStrategy = new HttpClient(new Handler(new Resolver(null), true) { InnerHandler = new Backend() });
            Assert.Equal(HttpStatusCode.Unauthorized, noStrategy.GetAsync("http://localhost/x").Result.StatusCode);
            Assert.Equal(1, strategy.Refreshed);
        }

        [Fact]
        public void ServerItemsGiveTheAuthenticationTypeAndIdpProviderStoredInThem()
        {
            var auth = new ServerConfigurationItem { Name = ServerType.RobotManager, Enabled = true };
            var idp = new ServerConfigurationItem { Name = ServerType.IdP, Enabled = false };
            Assert.Equal(ServerAuthenticationType.None, RaltaRixServerHelper.GetAuthenticationType(null, idp));
            Assert.Equal(ServerAuthenticationType.Basic, RaltaRixServerHelper.GetAuthenticationType(auth, idp));
            RaltaRixServerHelper.SetServerItemAuthenticationType(auth, "Kerberos");
            Assert.Equal(ServerAuthenticationType.Kerberos, RaltaRixServerHelper.GetAuthenticationType(auth, idp));
            idp.Enabled = true;
            Assert.Equal(ServerAuthenticationType.Idp, RaltaRixServerHelper.GetAuthenticationType(auth, idp));

            // No provider stored (older servers): STS over WS-Trust February 2005.
            Assert.Equal((IdpProvider.Sts, IdpTechnology.WsTrustFeb2005), RaltaRixServerHelper.GetServerItemIdpProviderInfo(idp));
            // The option pages store these names.
            RaltaRixServerHelper.SetServerItemProviderType(idp, "RobotManager");
            RaltaRixServerHelper.SetServerItemTechnology(idp, "Certificate");
            Assert.Equal((IdpProvider.RobotManager, IdpTechnology.Certificate), RaltaRixServerHelper.GetServerItemIdpProviderInfo(idp));
            RaltaRixServerHelper.SetServerItemProviderType(idp, "EntraID");
            RaltaRixServerHelper.SetServerItemTechnology(idp, "OIDCAuthorizationCode");
            Assert.Equal((IdpProvider.EntraId, IdpTechnology.OidcAuthorizationCode), RaltaRixServerHelper.GetServerItemIdpProviderInfo(idp));
            RaltaRixServerHelper.SetServerItemProviderType(idp, "Okta");
            Assert.Throws<NotSupportedException>(() => RaltaRixServerHelper.GetServerItemIdpProviderInfo(idp));
        }

        private sealed class Configurations : IAuthenticationConfigurationService
        {
            public readonly List<string> Calls = new();
            public string TokenServer;

            public BasicConfiguration GetBasicConfiguration(SecureString userName, SecureString password, Uri proxyUri)
            {
                Calls.Add("basic");
                return new BasicConfiguration { UserName = userName, Password = password };
            }

            public IdpConfiguration GetIdpStsSamlConfiguration(string stsUrl, string stsProxy, string oAuthUrl, Uri oAuthProxy, string wsTrustVersion)
            {
                Calls.Add($"sts {stsUrl} {wsTrustVersion}");
                return new IdpConfiguration { ProviderType = IdpProvider.Sts, ServerUrl = TokenServer, ClientId = "c", ClientSecret = "s", GrantType = "g", Assertion = "a" };
            }

            public IdpConfiguration GetIdpRmCertConfiguration(string baseUrl, Uri proxyUri, string identity, string certName, string storeName, string storeLocation)
            {
                Calls.Add($"rm {identity} {certName} {storeName} {storeLocation}");
                return new UnattendedRobotConfiguration { ProviderType = IdpProvider.RobotManager, ProviderTechnology = IdpTechnology.Certificate, ServerUrl = baseUrl,
                    ClientId = identity, CertificateIdentifier = certName, CertificateStoreName = storeName, CertificateStoreLocation = storeLocation };
            }

            public IdpConfiguration GetIdpConfiguration(IdpProvider provider, IdpTechnology technology, string oauthServerUrl, Uri oauthServerProxy, string idpServerUrl, Uri idpServerProxy) => throw new NotSupportedException();

            public IdpConfiguration GetIdpEntraIdConfiguration(IdpProvider provider, IdpTechnology technology, string oauthServerUrl, Uri oauthServerProxy, string idpServerUrl, Uri idpServerProxy) => throw new NotSupportedException();
        }

        [Fact]
        public void ConnectionManagerPicksTheSignInFromTheStoredServerItems()
        {
            using var server = new StandInServer();
            server.Routes[TokenPath] = _ => "{\"access_token\":\"sso\",\"expires_in\":3600}";
            var configurations = new Configurations { TokenServer = server.Url };
            var manager = new ConnectionManagerService(mContainer, null, mContainer.GetInstance<IAuthenticationOptionsService>(), configurations, null, null, mContainer.GetInstance<ILogger>());
            var rm = new ServerConfigurationItem { Name = ServerType.RobotManager, BaseUrl = "https://rm.example", Enabled = true };
            var idp = new ServerConfigurationItem { Name = ServerType.IdP, BaseUrl = "https://sts.example/adfs", Enabled = false };
            manager.SetServerConfigurationItem(rm, ServerType.RobotManager);
            manager.SetServerConfigurationItem(idp, ServerType.IdP);

            // Basic needs the credentials set first.
            Assert.Throws<ApplicationException>(() => manager.Authenticate(ServerType.RobotManager, OperatorType.Regular, true));
            manager.SetBasicCredentials(Secure("bob"), Secure("pw"));
            Assert.True(manager.Authenticate(ServerType.RobotManager, OperatorType.Regular, true));
            Assert.Equal("bob", Plain(manager.AuthenticationOptions.Username));

            // An enabled IdP item with the values the option page stores: an STS SAML token is exchanged.
            idp.Enabled = true;
            RaltaRixServerHelper.SetServerItemProviderType(idp, "STS");
            RaltaRixServerHelper.SetServerItemTechnology(idp, "WsTrust13");
            Assert.True(manager.Authenticate(ServerType.RobotManager, OperatorType.Regular, true));
            Assert.Equal("sso", Plain(manager.AuthenticationOptions.Token.AccessToken));
            Assert.Equal(IdpProvider.Sts, manager.GetIdpProviderInfo().provider);

            // STS only speaks WS-Trust; a robot certificate goes to Robot Manager, and fails without the certificate.
            RaltaRixServerHelper.SetServerItemTechnology(idp, "Certificate");
            Assert.Throws<ApplicationException>(() => manager.Authenticate(ServerType.RobotManager, OperatorType.Regular, true));
            RaltaRixServerHelper.SetServerItemProviderType(idp, "RobotManager");
            RaltaRixServerHelper.SetServerItemCertificateInfo(idp, "robot-cert", "My", "LocalMachine");
            Assert.False(manager.Authenticate(ServerType.RobotManager, OperatorType.Regular, true));
            Assert.Equal(new[] { "basic", "sts https://sts.example/adfs WsTrust13", "rm bob robot-cert My LocalMachine" }, configurations.Calls);
        }
    }
}
