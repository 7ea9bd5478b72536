/*
 * Command-line options for the runtime, bound by the CommandLine parser from the Option
 * attributes: a single letter gives the short form, the string gives the long name, and Hidden
 * options are left out of generated help. Every option is optional, and unset values keep their
 * type defaults, so strings stay null, flags false and numbers zero. The server password is the
 * only value not stored as given.
 */
using System.Diagnostics.CodeAnalysis;
using System.Security;
using CommandLine;
using RaltaRix.Utils.Extensions;

namespace Torrovio.Runtime.Core;

[ExcludeFromCodeCoverage]
public class RuntimeOptions
{
	/// <summary>
	/// Backing store for ServerPassword: the plain text from the command line is converted to a
	/// SecureString on set and converted back to a string on every get.
	/// </summary>
	private SecureString mServerPassword;

	[Option('p', "package", HelpText = "Full path of package to load on startup.")]
	public string PackagePath { get; set; }

	[Option('c', "context", HelpText = "Name of context to load.")]
	public string ContextName { get; set; }

	[Option("contextId", HelpText = "Id of context to load.", Hidden = true)]
	public string ContextId { get; set; }

	/// <summary>
	/// Typed as one char, not a string; it holds the null character when the option is absent.
	/// </summary>
	[Option("contextSuffix", HelpText = "Provides a unique ID suffix that is assigned when a new Citrix connection is started.")]
	public char ContextSuffix { get; set; }

	[Option("noContextStart", HelpText = "Indicates that context runtimes should not be automatically started when project starts.")]
	public bool NoContextAutoStart { get; set; }

	[Option("operatorId", HelpText = "Robot operator ID.")]
	public string RobotOperatorId { get; set; }

	[Option("workgroup", HelpText = "Robot workgroup.")]
	public string RobotWorkgroup { get; set; }

	[Option("robotIndex", HelpText = "Robot index.")]
	public string RobotIndex { get; set; }

	[Option("serverUserName", HelpText = "Server username.")]
	public string ServerUserName { get; set; }

	[Option("serverPassword", HelpText = "Server password.")]
	public string ServerPassword
	{
		get
		{
			return mServerPassword.FromSecureString();
		}
		set
		{
			mServerPassword = value.ToSecureStringAllowEmpty();
		}
	}

	[Option("noServerPackages", HelpText = "Indicates no server packages should be loaded.")]
	public bool NoServerPackages { get; set; }

	[Option('a', "assignment", Hidden = true)]
	public string AssignmentJson { get; set; }

	[Option("noSplash", HelpText = "Indicates if splash screen should be shown when project is loaded.")]
	public bool NoSplashScreen { get; set; }

	[Option("noUI", HelpText = "Indicates if UI should be shown when project is loaded.")]
	public bool NoUI { get; set; }

	/// <summary>
	/// The three mutex options are hidden and carry mutex names as plain strings; nothing in this
	/// class checks or creates them.
	/// </summary>
	[Option("readyMux", Hidden = true)]
	public string ReadyMutex { get; set; }

	[Option("showSplashMux", Hidden = true)]
	public string ShowSplashScreenMutex { get; set; }

	[Option("hideSplashMux", Hidden = true)]
	public string HideSplashScreenMutex { get; set; }

	[Option('e', "environment")]
	public string ActiveEnvironmentName { get; set; }

	[Option("environmentId")]
	public string ActiveEnvironmentId { get; set; }

	[Option("startedByStudio")]
	public bool StartedByStudio { get; set; }

	/// <summary>
	/// Only this option sets an explicit default, false, which is also the bool default.
	/// </summary>
	[Option("runLocal", HelpText = "In release mode, indicates whether stand-alone runtime should obey the RunLocal context setting.", Default = false)]
	public bool RunLocal { get; set; }

	/// <summary>
	/// Both Citrix timing values are plain ints with no unit or range checks here, and they are
	/// zero when omitted.
	/// </summary>
	[Option("pingInterval", HelpText = "Citrix virtual channel ping interval")]
	public int PingInterval { get; set; }

	[Option("responseWait", HelpText = "Time interval a Citrix message can wait for a response before sending a fail response")]
	public int MessageResponseWaitTimeout { get; set; }

	[Option("multiInstance", HelpText = "Allows multiple instances of runtime.")]
	public bool MultiInstance { get; set; }

	[Option("logSuffix", HelpText = "Appends provided text to runtime log files.")]
	public string LogSuffix { get; set; }

	[Option("runOffline", HelpText = "Indicates runtime shouldn't try to connect to robot manager, if true will override AllowRunOffline runtimeConfig setting.")]
	public bool RunOffline { get; set; }
}
