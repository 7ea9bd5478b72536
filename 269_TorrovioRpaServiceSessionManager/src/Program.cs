/*
 * Registers common services in a DI container, parses the command line, then gets a remoting proxy
 * to the session manager and asks it to log in or log off. Credentials typed on the command line
 * are encrypted before they are sent. Without them, the parameterless calls are used, and the
 * messages say the credential store supplies them. Every failure is printed, logged and ends the
 * process with -10, except parse errors, which exit with -2.
 */
using System;
using System.Security;
using Torrovio.RpaService.Common;
using CommandLine;
using Torrovio.Shared.DependencyInjection;
using Torrovio.Shared;

namespace Torrovio.RpaService.SessionManager
{
	/// <summary>
	/// Session Manager executable that provides log on and log off capability.
	/// </summary>
	public class SessionManagerProgram
	{
		public static void Main(String[] args)
		{
			IDIContainer container = new DIContainer();
			container.AddSingleton(() =>
			{
				return new ContainerRegistrationService(container);
			});
			var containerRegService = container.GetInstance<ContainerRegistrationService>();
			containerRegService.RegisterCommonServices();

			using (var options = new SessionManagerOptions())
			{
				Loggers.Info($"*** Initializing ***");
				var parser = new Parser(with =>
				{
					with.CaseSensitive = false;
					with.HelpWriter = Console.Error;
				});

				// With no arguments, the generated usage text is printed and the process exits
				// before any parsing.
				if (args == null || args.Length == 0)
				{
					Console.Write(options.GetUsage());
					Environment.Exit(-10);
				}

				// WithNotParsed exits on any parse error after help has been written to stderr, so
				// only a successful parse reaches the body.
				if (parser.ParseArguments(() => options, args).WithNotParsed(errors => Environment.Exit(-2)).Tag == ParserResultType.Parsed)
				{
					if (!options.Start && !options.Stop)
					{
						WriteAndLogError($"--start or --stop must be specified");
						Environment.Exit(-10);
					}

					Common.SessionManager proxy = null;
					try
					{
						// The proxy is created for the fixed remoting address; server faults
						// during the calls below are caught as RemotingException.
						proxy = (Common.SessionManager)Activator.GetObject(
												 typeof(Common.SessionManager),
												Common.SessionManager.REMOTING_ADDRESS);
					}
					catch (Exception ex)
					{
						WriteAndLogError("Error establishing server connection", ex);
						Environment.Exit(-10);
					}
				
					try
					{
						// Stop is tested first, so stop takes precedence over start.
						if(options.Stop)
						{
							if(options.CredentialsProvided)
							{
								WriteAndLogMessage($"Attempting to stop Runtime and log off with provided credentials...");
								// CredentialsProvided is true when any one of domain, user or
								// password is non-blank, so the other values may still be empty or
								// null here.
								var credentials = CredentialHelper.EncryptCredentials(options.Domain, options.User, options.Password.ToSecureString(), null, null, null);
								proxy.Logoff(credentials, null, null, false);

							}
							else
							{
								WriteAndLogMessage($"Attempting to stop Runtime and log off with credentials store credentials...");
								proxy.Logoff();
							}
						}
						else if(options.Start)
						{
							if(options.CredentialsProvided)
							{
								WriteAndLogMessage($"Attempting to login with provided credentials...");

								var credentials = CredentialHelper.EncryptCredentials(options.Domain, options.User, options.Password.ToSecureString(), null, null, null);

								proxy.Login(null, null, credentials);

							}
							else
							{
								WriteAndLogMessage($"Attempting to login with credentials store credentials...");
								proxy.Login();
							}
						}
					}
					catch (System.Runtime.Remoting.RemotingException ex)
					{
						WriteAndLogError("Server communication error", ex);
						Environment.Exit(-10);
					}
					catch (Exception ex)
					{
						WriteAndLogError("Error", ex);
						Environment.Exit(-10);
					}
				}
			}
		}

		private static void WriteAndLogMessage(String message)
		{
			Console.WriteLine(message);
			Loggers.Info(message);
		}

		/// <summary>
		/// With an exception, the console shows only its Message, while the logger receives the
		/// whole exception.
		/// </summary>
		private static void WriteAndLogError(String message, Exception exception = null)
		{
			if (exception == null)
			{
				Console.WriteLine(message);
				Loggers.Error(message, null);
				return;
			}
			else
			{
				Console.WriteLine($"{message}: {exception.Message}");
				Loggers.Error(message, exception);
			}
		}
	}
}
