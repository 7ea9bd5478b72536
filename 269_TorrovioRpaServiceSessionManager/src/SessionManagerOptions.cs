/*
 * Declares the options bound by CommandLineParser: start and stop flags plus optional domain, user
 * and password. Main reads CredentialsProvided to choose between explicit and stored credentials.
 * GetUsage builds help text by parsing an empty argument list into this instance.
 */
using System;
using System.Security;
using System.Net.Sockets;
using CommandLine;

namespace Torrovio.RpaService.SessionManager
{
	/// <summary>
	/// Command Line Options for Session Manager.
	/// </summary>
	public sealed class SessionManagerOptions : IDisposable
	{
		/// <summary>
		/// Start and stop sit in different option sets, which the parser treats as mutually
		/// exclusive.
		/// </summary>
		[Option("start", SetName = "start", HelpText = "Logs into Windows and starts Runtime.")]
		public Boolean Start { get; set; }

		[Option("stop", SetName = "stop", HelpText = "Stops Runtime and logs off Windows.")]
		public Boolean Stop { get; set; }

		[Option('d', "domain", HelpText = "Domain for logging in to Windows.")]
		public String Domain { get; set; }

		[Option('u', "user", HelpText = "User name for logging in to Windows.")]
		public String User { get; set; }

		/// <summary>
		/// A domain alone, with no user or password, still counts as credentials provided.
		/// </summary>
		[Option('p', "password", HelpText = "Password for logging in to Windows.")]
		public String Password { get; set; }

		/// <summary>
		/// Indicates if user credentials are provided.
		/// </summary>
		public Boolean CredentialsProvided => !String.IsNullOrWhiteSpace(User) || !String.IsNullOrWhiteSpace(Password) || !String.IsNullOrWhiteSpace(Domain);

		/// <summary>
		/// Prints command line usage.
		/// </summary>
		/// <returns></returns>
		public String GetUsage() => CommandLine.Text.HelpText.AutoBuild(new Parser().ParseArguments(() => this, new String[0]), current => current, example => example);
		
		#region IDisposable Support
		/// <summary>
		/// Nulls the three credential strings when the using block in Main ends.
		/// </summary>
		public void Dispose()
		{
			Domain = null;
			User = null;
			Password = null;
		}
		#endregion
	}
}
