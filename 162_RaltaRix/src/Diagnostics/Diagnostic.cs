/*
 * Provides static entry points that turn trace calls, exception reports and fatal-error requests
 * into messages sent to one of several outputs. Every Trace, Debug and Tag overload ends in
 * PublishInternalMessage. On first use it probes PublishInternalMessageImpl, and if that throws
 * FileNotFoundException it falls back to System.Diagnostics.Trace for the rest of the process. The
 * implementation raises MessageLogged, then offers the text to PublishToLogger, then to
 * ScoutInterop if it is initialized, and otherwise to Trace.WriteLine. Host facts gathered once by
 * the static constructor head every exception report, and the unhandled-exception handlers log,
 * notify subscribers, then kill the process.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Reflection;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Windows.Forms;

using RaltaRix.Messaging;

namespace RaltaRix.Diagnostics{
	/// <devdoc>
	///    A set of methods and properties that help you trace
	///    the execution of your code.
	/// </devdoc>
	public static partial class Diagnostic
	{
		/// <summary>
		/// Three-state probe result read by PublishInternalMessage. Null means the full publishing
		/// path has not yet been tried. True means it worked once and is always used. False means
		/// it threw FileNotFoundException, so every later message goes straight to
		/// System.Diagnostics.Trace.
		/// </summary>
		private static bool? mPNFIsAvailable = null;


		/// <summary>
		/// Supplies the localized placeholder text recorded in mDiagnosticInfo when a host fact
		/// cannot be read.
		/// </summary>
		private static System.Resources.ResourceManager mResourceManager = null;

		//Instance Members
		private static NameValueCollection mDiagnosticInfo;
		/// <summary>
		/// Set by the static constructor to "&lt;machine&gt;:&lt;application&gt;", for example
		/// "HOST1:robot" when the machine is HOST1 and the executable is robot.exe.
		/// </summary>
		private static string mIdentity;

		//SyncObject
		private static object mSyncObject = new object ();
		private static ReaderWriterLock mSettingsReaderWriterLock = new ReaderWriterLock ();
		private static ReaderWriterLock mLogLevelsReaderWriterLock = new ReaderWriterLock ();

		//Diagnostic Exception
		public static ThreadExceptionEventHandler UnhandledExceptionOccurred;

		//Internal Vars
		private static bool mInitMessagesLogged = false;

		//The file name that the Log File Writer will use
		private static string mLogFileName = "RaltaRix.Exception.Log";


		/// <summary>
		/// Static field initializers run in textual order before this body, so mDiagnosticName,
		/// which is declared near the end of the file, already holds "Diagnostic" when the keys
		/// below are built.
		/// </summary>
		static Diagnostic () {

			try
			{
				// Element 0 of the command-line arguments is the program path. "C:\apps\robot.exe"
				// gives the log name "robot.exe.Exception.Log". Any failure keeps the fixed
				// default instead.
				mLogFileName = Path.GetFileName (Environment.GetCommandLineArgs ()[0]) + ".Exception.Log";
			}
			catch
			{
				mLogFileName = "RaltaRix.Exception.Log";
			}

			// Resource Manager
			string resourcename = Assembly.GetExecutingAssembly().GetName().Name + ".Diagnostics.DiagnosticText";
			// Base name is "<executing assembly name>.Diagnostics.DiagnosticText", so the
			// resources must be embedded under that namespace in this assembly.
			mResourceManager = new System.Resources.ResourceManager (resourcename, Assembly.GetExecutingAssembly ());

			//Initialize _diagnosticInfo
			mDiagnosticInfo = new NameValueCollection ();


			// Each host fact is read in its own try, so one failure does not block the others. A
			// SecurityException stores the permission-denied text, any other exception stores the
			// access-failure text, and every key is always added exactly once.
			try 
			{
				mDiagnosticInfo.Add  (mDiagnosticName + ".MachineName", Environment.MachineName);
			}
			catch (System.Security.SecurityException)
			{
				mDiagnosticInfo.Add (mDiagnosticName + ".MachineName", mResourceManager.GetString ("RES_DIAGNOSTIC_PERMISSION_DENIED"));
			}
			catch
			{
				mDiagnosticInfo.Add  (mDiagnosticName + ".MachineName", mResourceManager.GetString ("RES_DIAGNOSTIC_INFOACCESS_EXCEPTION"));
			}

			try
			{
				mDiagnosticInfo.Add (mDiagnosticName + ".FullName", Assembly.GetExecutingAssembly().FullName);
			}
			catch (System.Security.SecurityException)
			{
				mDiagnosticInfo.Add (mDiagnosticName + ".FullName", mResourceManager.GetString ("RES_DIAGNOSTIC_PERMISSION_DENIED"));
			}
			catch
			{
				mDiagnosticInfo.Add (mDiagnosticName + ".FullName", mResourceManager.GetString ("RES_DIAGNOSTIC_INFOACCESS_EXCEPTION"));
			}

			try
			{
				mDiagnosticInfo.Add (mDiagnosticName + ".AppDomainName", AppDomain.CurrentDomain.FriendlyName);
			}
			catch (System.Security.SecurityException)
			{
				mDiagnosticInfo.Add (mDiagnosticName + ".AppDomainName", mResourceManager.GetString ("RES_DIAGNOSTIC_PERMISSION_DENIED"));
			}
			catch
			{
				mDiagnosticInfo.Add (mDiagnosticName + ".AppDomainName", mResourceManager.GetString ("RES_DIAGNOSTIC_INFOACCESS_EXCEPTION"));
			}

			try
			{
				// Keys take the form "Diagnostic.WindowsIdentity". PublishException prints them in
				// the order they were added here.
				mDiagnosticInfo.Add (mDiagnosticName + ".WindowsIdentity", WindowsIdentity.GetCurrent ().Name);
			}
			catch (System.Security.SecurityException)
			{
				mDiagnosticInfo.Add (mDiagnosticName + ".WindowsIdentity", mResourceManager.GetString ("RES_DIAGNOSTIC_PERMISSION_DENIED"));
			}
			catch
			{
				mDiagnosticInfo.Add (mDiagnosticName + ".WindowsIdentity", mResourceManager.GetString ("RES_DIAGNOSTIC_INFOACCESS_EXCEPTION"));
			}

			string exeNameAsApp;
			try
			{
				// Without the extension, "C:\apps\robot.exe" yields "robot". This name also forms
				// the second half of mIdentity.
				exeNameAsApp = Path.GetFileNameWithoutExtension (Environment.GetCommandLineArgs ()[0]);
			}
			catch
			{
				exeNameAsApp = "Torrovio Robot";
			}
			mDiagnosticInfo.Add (mDiagnosticName + ".ApplicationName", exeNameAsApp);

			// Reads back the two stored values, so a placeholder text for the machine name also
			// ends up in the identity string.
			mIdentity = mDiagnosticInfo.Get (mDiagnosticName + ".MachineName") + ":" +
				mDiagnosticInfo.Get(mDiagnosticName + ".ApplicationName");
		}

		/// <summary>
		/// Call this before tracing so that PublishInternalMessageImpl sends messages to
		/// ScoutInterop rather than to Trace.WriteLine. If ScoutInterop is already initialized,
		/// nothing happens. Otherwise it is initialized with the current drive root "\", and any
		/// failure is written to Trace and not rethrown.
		/// </summary>
		public static void Initialize() {
			if (!Torrovio.Interop.ScoutInterop.IsInitialized) {
				try {
					System.Diagnostics.Trace.WriteLine("Torrovio.Scout.Interop not initialized.  Attempting fallback initialization");
					string localRoot = @"\";
					Torrovio.Interop.ScoutInterop.Initialize(localRoot);
				} catch (Exception e) {
					System.Diagnostics.Trace.WriteLine($"Torrovio.Scout.Interop initialize failed.  Exception: {e}");
				}
			}
		}

		// Logs all the files inside the folder based on the search option provided
		// Default search option is "TopDirectoryOnly"
		public static void LogFileInfo (string path,SearchOption searchOption = SearchOption.TopDirectoryOnly,
			string filter = "*.*")
		{
			// Passes for every level because IsTrace returns true.
			if (!IsTrace(TraceLevel.Verbose)) return;

			// 1. get the directory info of the given path
			DirectoryInfo pathInfo = new DirectoryInfo(path);
			//2. Check if the directory exists
			if (pathInfo.Exists)
			{
					// GetFiles sits outside the per-file try, so an enumeration failure such as a
					// bad filter or denied access reaches the caller. Failures reading one file's
					// version data are logged and the loop continues. A directory that does not
					// exist logs nothing.
					var files = pathInfo.GetFiles(filter,searchOption);
					foreach (System.IO.FileInfo file in files)
					{
						try
						{              
							// A fresh FileInfo is built from the full path to read LastWriteTime
							// alongside the version resource of the same file.
							FileInfo fileInfo = new FileInfo(file.FullName);
         
							var versionInfo = FileVersionInfo.GetVersionInfo(file.FullName);
         
							TraceVerbose(TraceCategory.FILE_VERSION_INFO, string.Format(@"File Name='{0}', File Version='{1}', Product Version='{2}', Last Write Time = '{3}'",
								file.FullName,
								versionInfo.FileVersion,versionInfo.ProductVersion,fileInfo.LastWriteTime
							));
						}
						catch
						{
							TraceVerbose(string.Format(@"Failed to Log file information for '{0}'",file.FullName));
						}
					}
			}
		} // LogFileInfo method ends

		/// <summary>
		/// Order matters here. The exception is traced and published first, then subscribers hear
		/// about it, and only then is the process killed, because nothing after FinalCurtain runs.
		/// </summary>
		private static void ProcessUnhandledException (Exception ex)
		{
			if (ex == null)
				throw new ArgumentNullException ("ex");

			//Log the exception (publish to sinks registered)
			Trace (TraceLevel.Error, "DiagExceptionHandler", "Unhandled Exception: " + ex.Message);
			PublishException (ex, null);

			if (UnhandledExceptionOccurred != null) {
				TraceVerbose ("Firing UnhandledExceptionOccurred event.");
				// The sender is null because the class is static. Subscribers receive the original
				// exception wrapped in ThreadExceptionEventArgs.
				UnhandledExceptionOccurred (null, new System.Threading.ThreadExceptionEventArgs (ex));
			}

			FinalCurtain(ex, "DiagnosticExceptionHandler");
		}

		/// <summary>
		/// This is the unexpected error (Exception) handler.
		/// You can forward these to clients to allow them to recevie contract specfic communications before the framework is torn down.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private static void ThreadExceptionHandler (object sender, ThreadExceptionEventArgs e) {
			ProcessUnhandledException (e.Exception);
		}

		/// <summary>
		/// This is the unexpected error (Exception) handler.
		/// You can forward these to clients to allow them to recevie contract specfic communications before the framework is torn down.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		public static void DiagnosticExceptionHandler (object sender, UnhandledExceptionEventArgs args) {
			// ExceptionObject is typed as object, so a thrown non-Exception object makes this cast
			// fail with InvalidCastException before anything is logged.
			Exception ex = (Exception)args.ExceptionObject;
			ProcessUnhandledException (ex);
		}


		/// <summary>
		/// Delegates to the two-argument overload with a blank message.
		/// </summary>
		public static void FinalCurtain(Exception exception) {
			FinalCurtain(exception, " ");
		}

		public static void FinalCurtain(Exception exception, string msg) {
			// Process.Kill ends the process at once. Pending finally blocks, other handlers and
			// buffered output that has not been flushed do not run.
			Process.GetCurrentProcess ().Kill ();
		}

		/// <summary>
		/// Subscribers see a new Exception carrying msg, which has no stack trace because it was
		/// never thrown. After that the process is killed.
		/// </summary>
		public static void FatalError(string msg) {

			if (UnhandledExceptionOccurred != null) {
				TraceVerbose ("Firing FatalError event");
				UnhandledExceptionOccurred (null, new System.Threading.ThreadExceptionEventArgs (new Exception(msg)));
			}

			Process.GetCurrentProcess ().Kill ();
		}


		/// <summary>
		/// Returns true for every level, so the level checks in LogFileInfo and
		/// PublishInternalMessageImpl never stop a message.
		/// </summary>
		public static bool IsTrace(TraceLevel msgType) {
			return true;
		}


		// All the equivalent methods on the Diagnostic Source class
		public static void Trace (TraceLevel msgType, string category, string msg, string verboseMsg, string tag)
		{
			// Every public trace overload ends here with both component arguments null, so
			// FormatFallbackMessage never adds DesignComponent or Component parts for these calls.
			PublishInternalMessage (PublishSource.Trace, msgType, category, null, null, msg, verboseMsg, tag);
		}

		public static void Trace (TraceLevel msgType, string category, string msg, string verboseMsg)
		{
			Trace (msgType, category, msg, verboseMsg, " ");
		}

		public static void Trace (TraceLevel msgType, string category, string msg)
		{
			// The blank " " placeholders for verboseMsg and tag are trimmed away by
			// FormatFallbackMessage. A blank category is not trimmed, so Trace(Info, " ", "ready")
			// formats as "  - ready".
			Trace (msgType, category, msg, " ", " ");
		}

		public static void Trace (TraceLevel msgType, string msg) {
			Trace (msgType, " ", msg, " ", " ");
		}

		public static void TraceError (string category, string msg, string verboseMsg)
		{
			Trace (TraceLevel.Error, category, msg, verboseMsg, " ");
		}

		public static void TraceError (string category, string msg)
		{
			Trace (TraceLevel.Error, category, msg, " ", " ");
		}

		public static void TraceError (string msg)
		{
			Trace (TraceLevel.Error, " ", msg, " ", " ");
		}

		public static void TraceWarning (string category, string msg, string verboseMsg)
		{
			Trace (TraceLevel.Warning, category, msg, verboseMsg, " ");
		}

		public static void TraceWarning (string category, string msg)
		{
			Trace (TraceLevel.Warning, category, msg, " ", " ");
		}

		public static void TraceWarning (string msg)
		{
			Trace (TraceLevel.Warning, " ", msg, " ", " ");
		}

		public static void TraceInfo (string category, string msg, string verboseMsg)
		{
			Trace (TraceLevel.Info, category, msg, verboseMsg, " ");
		}

		public static void TraceInfo (string category, string msg)
		{
			Trace (TraceLevel.Info, category, msg, " ", " ");
		}

		public static void TraceInfo(string msg)
		{
			Trace (TraceLevel.Info, " ", msg, " ", " ");
		}

		public static void TraceVerbose (string category, string msg, string verboseMsg)
		{
			Trace (TraceLevel.Verbose, category, msg, verboseMsg, " ");
		}

		public static void TraceVerbose (string category, string msg)
		{
			Trace (TraceLevel.Verbose, category, msg, " ", " ");
		}

		public static void TraceVerbose(string msg)
		{
			Trace (TraceLevel.Verbose, " ", msg, " ", " ");
		}

		// Tags
		public static void TraceTag(TraceLevel msgType, string msg, string tag, string category, string verboseMsg)
		{
			// The tag overloads take msg and tag before category and verboseMsg, the reverse of
			// Trace. Reordering arguments here silently swaps fields.
			Trace(msgType, category, msg, verboseMsg, tag);
		}

		public static void TraceTag(TraceLevel msgType, string msg, string tag, string category)
		{
			Trace(msgType, category, msg, " ", tag);
		}

		public static void TraceTag(TraceLevel msgType, string msg, string tag)
		{
			Trace(msgType, " ", msg, " ", tag);
		}

		public static void TraceErrorTag(string category, string msg, string verboseMsg, string tag)
		{
			Trace(TraceLevel.Error, category, msg, verboseMsg, tag);
		}

		public static void TraceErrorTag(string category, string msg, string tag)
		{
			Trace(TraceLevel.Error, category, msg, " ", tag);
		}

		public static void TraceErrorTag(string msg, string tag)
		{
			Trace(TraceLevel.Error, " ", msg, " ", tag);
		}

		public static void TraceWarningTag(string category, string msg, string verboseMsg, string tag)
		{
			Trace(TraceLevel.Warning, category, msg, verboseMsg, tag);
		}

		public static void TraceWarningTag(string category, string msg, string tag)
		{
			Trace(TraceLevel.Warning, category, msg, " ", tag);
		}

		public static void TraceWarningTag(string msg, string tag)
		{
			Trace(TraceLevel.Warning, " ", msg, " ", tag);
		}

		public static void TraceInfoTag(string category, string msg, string verboseMsg, string tag)
		{
			Trace(TraceLevel.Info, category, msg, verboseMsg, tag);
		}

		public static void TraceInfoTag(string category, string msg, string tag)
		{
			Trace(TraceLevel.Info, category, msg, " ", tag);
		}

		public static void TraceInfoTag(string msg, string tag)
		{
			Trace(TraceLevel.Info, " ", msg, " ", tag);
		}

		public static void TraceVerboseTag(string category, string msg, string verboseMsg, string tag)
		{
			Trace(TraceLevel.Verbose, category, msg, verboseMsg, tag);
		}

		public static void TraceVerboseTag(string category, string msg, string tag)
		{
			Trace(TraceLevel.Verbose, category, msg, " ", tag);
		}

		public static void TraceVerboseTag(string msg, string tag)
		{
			Trace(TraceLevel.Verbose, " ", msg, " ", tag);
		}

		public static void TraceFormat(string format,params object[] args)
		{
			// String.Format throws FormatException when the format names more arguments than are
			// supplied. For example, TraceFormat("{0} of {1}", 3, 5) publishes "3 of 5" at Info.
			string NewMsg = String.Format(format,args);
			Trace(TraceLevel.Info, " ", NewMsg, " ", " ");
		}



		// Debug versions of all methods
		[System.Diagnostics.Conditional("DEBUG")]
		public static void Debug (TraceLevel msgType, string category, string msg, string verboseMsg, string tag)
		{
			// These Debug overloads carry Conditional("DEBUG"), so the compiler drops calls to
			// them unless DEBUG is defined when the calling code is built. Arguments at the call
			// site are not evaluated either.
			Trace (msgType, category, msg, verboseMsg, tag);
		}

		[System.Diagnostics.Conditional("DEBUG")]
		public static void Debug (TraceLevel msgType, string category, string msg, string verboseMsg)
		{
			Trace (msgType, category, msg, verboseMsg);
		}

		[System.Diagnostics.Conditional("DEBUG")]
		public static void Debug (TraceLevel msgType, string category, string msg)
		{
			Trace (msgType, category, msg);
		}

		[System.Diagnostics.Conditional("DEBUG")]
		public static void Debug (TraceLevel msgType, string msg) {
			Trace (msgType, msg);
		}

		[System.Diagnostics.Conditional("DEBUG")]
		public static void DebugError (string category, string msg, string verboseMsg)
		{
			TraceError (category, msg, verboseMsg);
		}

		[System.Diagnostics.Conditional("DEBUG")]
		public static void DebugError (string category, string msg)
		{
			TraceError (category, msg);
		}

		[System.Diagnostics.Conditional("DEBUG")]
		public static void DebugError (string msg)
		{
			TraceError (msg);
		}

		[System.Diagnostics.Conditional("DEBUG")]
		public static void DebugWarning (string category, string msg, string verboseMsg)
		{
			TraceWarning (category, msg, verboseMsg);
		}

		[System.Diagnostics.Conditional("DEBUG")]
		public static void DebugWarning (string category, string msg)
		{
			TraceWarning (category, msg);
		}

		[System.Diagnostics.Conditional("DEBUG")]
		public static void DebugWarning (string msg)
		{
			TraceWarning (msg);
		}

		[System.Diagnostics.Conditional("DEBUG")]
		public static void DebugInfo (string category, string msg, string verboseMsg)
		{
			TraceInfo (category, msg, verboseMsg);
		}

		[System.Diagnostics.Conditional("DEBUG")]
		public static void DebugInfo (string category, string msg)
		{
			TraceInfo (category, msg);
		}

		[System.Diagnostics.Conditional("DEBUG")]
		public static void DebugInfo(string msg)
		{
			TraceInfo (msg);
		}

		[System.Diagnostics.Conditional("DEBUG")]
		public static void DebugVerbose (string category, string msg, string verboseMsg)
		{
			TraceVerbose (category, msg, verboseMsg);
		}

		[System.Diagnostics.Conditional("DEBUG")]
		public static void DebugVerbose (string category, string msg)
		{
			TraceVerbose (category, msg);
		}

		[System.Diagnostics.Conditional("DEBUG")]
		public static void DebugVerbose(string msg)
		{
			TraceVerbose (msg);
		}

		// Debug and Tags
		[System.Diagnostics.Conditional("DEBUG")]
		public static void DebugTag(TraceLevel msgType, string msg, string tag, string category, string verboseMsg)
		{
			TraceTag(msgType, msg, tag, category, verboseMsg);
		}

		[System.Diagnostics.Conditional("DEBUG")]
		public static void DebugTag(TraceLevel msgType, string msg, string tag, string category)
		{
			TraceTag(msgType, msg, tag, category);
		}

		[System.Diagnostics.Conditional("DEBUG")]
		public static void DebugTag(TraceLevel msgType, string msg, string tag)
		{
			TraceTag(msgType, msg, tag);
		}

		[System.Diagnostics.Conditional("DEBUG")]
		public static void DebugErrorTag(string category, string msg, string verboseMsg, string tag)
		{
			TraceErrorTag(category, msg, verboseMsg, tag);
		}

		[System.Diagnostics.Conditional("DEBUG")]
		public static void DebugErrorTag(string category, string msg, string tag)
		{
			TraceErrorTag(category, msg, tag);
		}

		[System.Diagnostics.Conditional("DEBUG")]
		public static void DebugErrorTag(string msg, string tag)
		{
			TraceErrorTag(msg, tag);
		}

		[System.Diagnostics.Conditional("DEBUG")]
		public static void DebugWarningTag(string category, string msg, string verboseMsg, string tag)
		{
			TraceWarningTag(category, msg, verboseMsg, tag);
		}

		[System.Diagnostics.Conditional("DEBUG")]
		public static void DebugWarningTag(string category, string msg, string tag)
		{
			TraceWarningTag(category, msg, tag);
		}

		[System.Diagnostics.Conditional("DEBUG")]
		public static void DebugWarningTag(string msg, string tag)
		{
			TraceWarningTag(msg, tag);
		}

		[System.Diagnostics.Conditional("DEBUG")]
		public static void DebugInfoTag(string category, string msg, string verboseMsg, string tag)
		{
			TraceInfoTag(category, msg, verboseMsg, tag);
		}

		[System.Diagnostics.Conditional("DEBUG")]
		public static void DebugInfoTag(string category, string msg, string tag)
		{
			TraceInfoTag(category, msg, tag);
		}

		[System.Diagnostics.Conditional("DEBUG")]
		public static void DebugInfoTag(string msg, string tag)
		{
			TraceInfoTag(msg, tag);
		}

		[System.Diagnostics.Conditional("DEBUG")]
		public static void DebugVerboseTag(string category, string msg, string verboseMsg, string tag)
		{
			TraceVerboseTag(category, msg, verboseMsg, tag);
		}

		[System.Diagnostics.Conditional("DEBUG")]
		public static void DebugVerboseTag(string category, string msg, string tag)
		{
			TraceVerboseTag(category, msg, tag);
		}

		[System.Diagnostics.Conditional("DEBUG")]
		public static void DebugVerboseTag(string msg, string tag)
		{
			TraceVerboseTag(msg, tag);
		}


		// Method Tracing
		[System.Diagnostics.Conditional("VERBOSE")]
		public static void MethodTrace (params object[] parameters)
		{
			// Conditional("VERBOSE") removes calls unless VERBOSE is defined. Frame 0 is this
			// method and frame 1 is its caller, so this must be called directly from the method
			// being traced.
			StackTrace st = new StackTrace (true);
			StringBuilder sb = new StringBuilder ();
			System.Diagnostics.StackFrame sf = st.GetFrame (1);

			MethodBase mb = sf.GetMethod ();

			sb.AppendFormat ("{0}.{1}( ", mb.DeclaringType.Name, mb.Name);

			ParameterInfo[] ps = mb.GetParameters ();

			// Values print only when their count matches the caller's declared parameters. A
			// mismatch adds the marker and lists types and names only, and passing no array lists
			// them as well. Foo(int a, string b) traced with (5, null) gives "Cls.Foo(
			// [System.Int32] a=5, [System.String] b=NULL )".
			if (parameters != null && ps.Length != parameters.Length)
				sb.Append ("[Invalid parameter count] ");

			int paramCount = 0;
			foreach (System.Reflection.ParameterInfo pi in ps) {
				if (pi.IsOut)
					sb.Append ("[out]");
				sb.Append ("[");
				sb.Append (pi.ParameterType.FullName);
				sb.Append ("] ");
				sb.Append (pi.Name);
				if (parameters != null && ps.Length == parameters.Length) {
					sb.Append ("=");
					if (parameters [paramCount] == null) {
						sb.Append ("NULL");
					} else {
						sb.Append (parameters [paramCount].ToString ());
					}
				}
				paramCount++;
				// The comma goes between entries only, never after the last one.
				if (paramCount < ps.Length)
					sb.Append (", ");
			}
			sb.Append (" )");
			TraceVerbose ("Method Call", sb.ToString ());
		}

		[System.Diagnostics.Conditional("VERBOSE")]
		public static void MethodExit()
		{
			// Uses the same caller-frame rule as MethodTrace and records only "Type.Method(  )".
			StackTrace st = new StackTrace (true);
			StringBuilder sb = new StringBuilder ();
			System.Diagnostics.StackFrame sf = st.GetFrame (1);

			MethodBase mb = sf.GetMethod ();

			sb.AppendFormat ("{0}.{1}( ", mb.DeclaringType.Name, mb.Name);
			sb.Append (" )");

			TraceVerbose ("Method Exit", sb.ToString ());
		}

		public static string ExceptionReport (Exception exception)
		{
			return ExceptionReport (exception, false);
		}

		/// <summary>
		/// The reflection report reads every public property, and a failing property getter makes
		/// it fall back to the fixed-field report for that exception. The safe report reads only
		/// type, source, message, help link and stack trace.
		/// </summary>
		public static string ExceptionReport (Exception exception, bool reflectionSafe)
		{
			if (reflectionSafe)
				return ExceptionReportReflectionSafe (exception);
			else
				return ExceptionReportReflection (exception);
		}

		/// <summary>
		/// Defaults to Error level and the "Exception" category.
		/// </summary>
		public static void PublishException (Exception exception, NameValueCollection additionalInfo = null) {
			PublishException (TraceLevel.Error, "Exception", exception, additionalInfo);
		}

		public static void PublishException (string category,Exception exception, NameValueCollection additionalInfo = null) {
			PublishException (TraceLevel.Error, category, exception, additionalInfo);
		}

		public static void PublishException (TraceLevel level, string category, Exception exception, NameValueCollection additionalInfo = null)
		{
			try
			{
				StringBuilder sbExceptionInfo = new StringBuilder ();

				sbExceptionInfo.AppendFormat ("{0}General Information{0}{0}", System.Environment.NewLine);

				//Build DIAGNOSTIC INFO for output
				sbExceptionInfo.AppendFormat ("{0}Diagnostic Info:", System.Environment.NewLine);
				// The host facts collected by the static constructor open every report, followed
				// by any caller-supplied pairs.
				foreach (string key in mDiagnosticInfo)
					sbExceptionInfo.AppendFormat ("{0}{1}: {2}", System.Environment.NewLine, key, mDiagnosticInfo.Get (key));
				sbExceptionInfo.AppendFormat ("{0}", System.Environment.NewLine);

				//Build ADDITIONAL INFORMATION for output
				if (additionalInfo != null) {
					sbExceptionInfo.AppendFormat ("{0}Additional Info:", System.Environment.NewLine);
					foreach (string key in additionalInfo)
						sbExceptionInfo.AppendFormat ("{0}{1}: {2}", System.Environment.NewLine, key, additionalInfo.Get (key));
					sbExceptionInfo.AppendFormat ("{0}", System.Environment.NewLine);
				}

				// Always uses the full reflection report, so exception types with custom
				// properties contribute those values too.
				sbExceptionInfo.AppendFormat ("{0}Exception Information{0}{0}{1}", System.Environment.NewLine, ExceptionReport(exception));

				// The short message is the exception's Message, and the whole report travels as
				// the verbose text.
				PublishInternalMessage (PublishSource.Exception, level, category, null, null, exception.Message, sbExceptionInfo.ToString (), " ");
			}
			catch (Exception)
			{
				//swallow exceptions
			}
		}

		//Dumps the current stack trace
		public static void PublishStackTrace()
		{
			// With symbols missing, GetFileName returns null and the line number is 0, so a line
			// reads ".Method - Line:0". Frame 0 is PublishStackTrace itself.
			StackTrace st = new StackTrace(true);
			StringBuilder sb = new StringBuilder();
			sb.AppendLine("");
			for(int i = 0; i < st.FrameCount; i++)
			{
				StackFrame frame = st.GetFrame(i);			
				sb.AppendLine($"{frame.GetFileName()}.{frame.GetMethod().Name} - Line:{frame.GetFileLineNumber()}");
		   }	   
		   // Published at Info under the "External" category with the frame list as the verbose
		   // text.
		   PublishInternalMessage(PublishSource.Trace,TraceLevel.Info,"External",null,null,"Stack Trace Output",sb.ToString()," ");
		}

		/// <summary>
		/// Appends only the optional parts that are non-blank after trimming, each prefixed with ",
		/// ". For example ("Net", null, null, "lost", " retry 3 ", " ") returns "Net - lost,
		/// Verbose Message: retry 3".
		/// </summary>
		internal static string FormatFallbackMessage(string category, string designCompName, string compName, string msg, string verboseMsg, string tag)
		{
			StringBuilder sb = new StringBuilder();
			if(designCompName != null && !String.IsNullOrEmpty(designCompName.Trim()))
				sb.Append(", DesignComponent: " + designCompName.Trim());
			if(compName != null && !String.IsNullOrEmpty(compName.Trim()))
				sb.Append(", Component: " + compName.Trim());
			if(tag != null && !String.IsNullOrEmpty(tag.Trim()))
				sb.Append(", Tag: " + tag.Trim());
			if(verboseMsg != null && !String.IsNullOrEmpty(verboseMsg.Trim()))
				sb.Append(", Verbose Message: " + verboseMsg.Trim());

			return string.Format("{0} - {1}{2}", category, msg, sb.ToString());
		}
		
		private static void PublishInternalMessage (PublishSource source, TraceLevel msgType, string category, string designComp, string comp, string msg, string longMsg, string tag)
		{
			// Once the probe has succeeded, exceptions from the implementation reach the caller.
			if (mPNFIsAvailable == true)
				PublishInternalMessageImpl (source, msgType, category, designComp, comp, msg,  longMsg, tag);
			else
			{
				//Check to see if PNF is available...
				if (!mPNFIsAvailable.HasValue)
					try
					{
						// The first message doubles as the probe. Exceptions other than
						// FileNotFoundException escape and leave the flag null, so the next
						// message probes again.
						PublishInternalMessageImpl (source, msgType, category, designComp, comp, msg, longMsg, tag);
						mPNFIsAvailable = true;
					}
					catch (FileNotFoundException)
					{
						mPNFIsAvailable = false;
					}

				//If no PNF is available, simply revert to System.Diagnostics as a fallback
				if (mPNFIsAvailable == false)
				{
					// Also runs for the message whose probe just failed, so that message is not
					// lost.
					string fallbackOutput = FormatFallbackMessage (category, designComp, comp, msg, longMsg, tag);
					System.Diagnostics.Trace.WriteLine (fallbackOutput);
				}
			}
		}

		// This is called by every external Diagnostic call (through PublishInternalMessage)
		private static void PublishInternalMessageImpl (PublishSource source, TraceLevel msgType, string category, string designComp, string comp, string msg, string longMsg, string tag) {
			// Subscribers are notified before the level check and before any output target is
			// chosen, so they see every message. The timestamp is local time.
			if (MessageLogged != null) {
				var args = new LogMessageEventArgs() {
					MessageType = msgType,
					Message = msg,
					TimeStamp = DateTime.Now,
					VerboseMessage = longMsg,
					Tag = tag
				};
				MessageLogged(null, args);
			}

			if (!IsTrace(msgType))
				return;

			// The one-time startup lines are written before the first ScoutInterop message so that
			// they appear ahead of it.
			LogInitialMessages ();

			string consolidatedMessage = FormatFallbackMessage(category, designComp, comp, msg, longMsg, tag);
			// When PublishToLogger returns true the message counts as delivered, and neither Trace
			// nor ScoutInterop receives it.
			if (PublishToLogger(msgType, category, consolidatedMessage))
				return;

			if (!Torrovio.Interop.ScoutInterop.IsInitialized) {
				// The level is prefixed here because Trace.WriteLine has no level of its own, for
				// example "[Warning] Net - lost".
				System.Diagnostics.Trace.WriteLine($"[{msgType}] {consolidatedMessage}");
				return;
			}

			// Trace to the Fusion log
			switch (msgType) {
				case TraceLevel.Error:
					Torrovio.Interop.ScoutInterop.Trace (Torrovio.Interop.TraceSource.Robot, Torrovio.Interop.TraceLevel.Error, consolidatedMessage, []);
					break;
				case TraceLevel.Warning:
					Torrovio.Interop.ScoutInterop.Trace (Torrovio.Interop.TraceSource.Robot, Torrovio.Interop.TraceLevel.Warning, consolidatedMessage, []);
					break;
				case TraceLevel.Info:
					Torrovio.Interop.ScoutInterop.Trace (Torrovio.Interop.TraceSource.Robot, Torrovio.Interop.TraceLevel.Info, consolidatedMessage, []);
					break;
				case TraceLevel.Verbose:
					Torrovio.Interop.ScoutInterop.Trace (Torrovio.Interop.TraceSource.Robot, Torrovio.Interop.TraceLevel.Verbose, consolidatedMessage, []);
					break;
				default:
					break;
			}
		}


		//Support Methods
		private static string GetComponentName (System.ComponentModel.IComponent comp)
		{
			// Returns the site name, or the component's full type name when that name is blank. It
			// returns an empty string when there is no component or it is not sited.
			string name;
			if (comp != null && comp.Site != null)
			{
				//Attempt to get name as set in the site
				name = comp.Site.Name;

				//If blank get full class name
				if (String.IsNullOrEmpty (name))
					name = comp.GetType ().FullName;
			}
			else
				name = String.Empty;

			return name;
		}

		/// <summary>
		/// Raised for every published message, with a null sender.
		/// </summary>
		public static event EventHandler<LogMessageEventArgs> MessageLogged;

		private static void LogInitialMessages () {
			//If has already been logged then exit
			if (mInitMessagesLogged)
				return;

			// Returning before setting the flag means the startup lines are retried until
			// ScoutInterop becomes initialized.
			if (!Torrovio.Interop.ScoutInterop.IsInitialized)
				return;

			//Make condition true so multiple calls don't need to go through the check
			mInitMessagesLogged = true;

			//Catch any problems with extracting assembly information...
			try	{
				// The flag is already set, so a failure reading the assembly version is swallowed
				// and never retried.
				Torrovio.Interop.ScoutInterop.Trace (Torrovio.Interop.TraceSource.Robot, Torrovio.Interop.TraceLevel.Info, "Diagnostic Publisher Started");
				Torrovio.Interop.ScoutInterop.Trace (Torrovio.Interop.TraceSource.Robot, Torrovio.Interop.TraceLevel.Info, string.Format("{0} assembly version {1}", 
					Assembly.GetExecutingAssembly ().GetName ().Name,
					FileVersionInfo.GetVersionInfo (Assembly.GetExecutingAssembly ().Location).FileVersion));
			} catch (Exception) {}
		}


		#region Exception Utility Methods
		/// <summary>
		/// Walks the InnerException chain outermost first and numbers each entry 1, 2, 3 and so on.
		/// The loop is do-while, so the argument must not be null.
		/// </summary>
		private static string ExceptionReportReflection (Exception exception)
		{
			StringBuilder sb = new StringBuilder {};
			Exception e = exception;
			int exceptionCount = 1;

			do
			{
				//Handle model lead exceptions where Try#Invoke exceptions sits above the real exception object
				try
				{
					sb.Append (SingleExceptionReportReflection (e, exceptionCount));
				}
				catch (System.Reflection.TargetInvocationException)
				{
					// Reflective property reads report a failing getter as
					// TargetInvocationException, which is why that case drops to the fixed-field
					// report.
					sb.Append (SingleExceptionReportReflectionSafe (e, exceptionCount));
				}

				//Add stacktrace if not null
				if (e.StackTrace != null)
				{
					// SingleExceptionReportReflection skips the StackTrace property, so the trace
					// is appended here after the property list.
					sb.AppendFormat ("{0}{0}StackTrace Information{0}{1}", Environment.NewLine, TEXT_SEPARATOR);
					sb.AppendFormat ("{0}{1}", Environment.NewLine, e.StackTrace);
				}

				e = e.InnerException;

				exceptionCount++;
			} while (e != null);

			return sb.ToString ();
		}

		/// <summary>
		/// Uses the same chain walk and numbering as ExceptionReportReflection, but takes every
		/// entry, stack trace included, from the fixed-field report.
		/// </summary>
		private static string ExceptionReportReflectionSafe (Exception exception)
		{
			StringBuilder sb = new StringBuilder {};
			Exception e = exception;
			int exceptionCount = 1;

			do
			{
				sb.Append (SingleExceptionReportReflectionSafe (e, exceptionCount));

				e = e.InnerException;

				exceptionCount++;
			} while (e != null);

			return sb.ToString ();
		}

		private static string SingleExceptionReportReflectionSafe (Exception currentException, int intExceptionCount)
		{
			StringBuilder sb = new StringBuilder {};

			// Each entry opens with a blank line, then "n) Exception Information" and the
			// separator line.
			sb.AppendFormat ("{0}{0}{1}) Exception Information{0}{2}", Environment.NewLine, intExceptionCount, TEXT_SEPARATOR);

			//Always safe...
			sb.AppendFormat ("{0}Exception Type: {1}", Environment.NewLine, currentException.GetType ().FullName);
			if (!String.IsNullOrEmpty (currentException.Source))	sb.AppendFormat ("{0}Source: {1}", Environment.NewLine, currentException.Source);
			if (!String.IsNullOrEmpty (currentException.Message))	sb.AppendFormat ("{0}Message: {1}", Environment.NewLine, currentException.Message);
			if (!String.IsNullOrEmpty (currentException.HelpLink))	sb.AppendFormat ("{0}HelpLink: {1}", Environment.NewLine, currentException.HelpLink);

			//Output stack trace
			if (!String.IsNullOrEmpty (currentException.StackTrace))
			{
				sb.AppendFormat ("{0}{0}StackTrace Information{0}{1}", Environment.NewLine, TEXT_SEPARATOR);
				sb.AppendFormat ("{0}{1}", Environment.NewLine, currentException.StackTrace);
			}

			return sb.ToString ();
		}

		/// <summary>
		/// Lists every public property except InnerException and StackTrace, which the caller
		/// handles. The type checks run in a set order: NameValueCollection and IDictionary both
		/// implement ICollection, and char[] is an ICollection&lt;char&gt;, so each must be tested
		/// before the general ICollection branch.
		/// </summary>
		private static string SingleExceptionReportReflection (Exception currentException, int intExceptionCount)
		{
			StringBuilder sb = new StringBuilder {};

			sb.AppendFormat ("{0}{0}{1}) Exception Information{0}{2}", Environment.NewLine, intExceptionCount, TEXT_SEPARATOR);
			sb.AppendFormat ("{0}Exception Type: {1}", Environment.NewLine, currentException.GetType ().FullName);

			PropertyInfo[] pis = currentException.GetType ().GetProperties ();
			foreach (PropertyInfo pi in pis)
				if (pi.Name != "InnerException" && pi.Name != "StackTrace")
				{
					object objValue = pi.GetValue (currentException, null);
					if (objValue == null)
						sb.AppendFormat ("{0}{1}: NULL", Environment.NewLine, pi.Name);
					else
						if (objValue is NameValueCollection)
					{
						NameValueCollection col = objValue as NameValueCollection;
						sb.AppendFormat ("{0}{1}: NameValueCollection with {2} items", Environment.NewLine, pi.Name, col.Count);

						// Collections print at most mMaxItemsToOutputInExceptionReportCollection
						// entries. A Data dictionary with 12 entries prints its count of 12, the
						// notice "Displaying first 10 items", then 10 key and value lines.
						if (col.Count > mMaxItemsToOutputInExceptionReportCollection)
							sb.AppendFormat ("{0}Displaying first {1} items", Environment.NewLine, mMaxItemsToOutputInExceptionReportCollection);

						for (int i = 0; (i < col.Count && i < mMaxItemsToOutputInExceptionReportCollection); i++)
							sb.AppendFormat ("{0}\t{1}: {2}", Environment.NewLine, col.GetKey (i), col[i]);
					} else if (objValue is IDictionary) {
						IDictionary col = objValue as IDictionary;
						sb.AppendFormat ("{0}{1}: IDictionary ({2}) with {3} items", Environment.NewLine, pi.Name, objValue.GetType (), col.Count);

						if (col.Count > mMaxItemsToOutputInExceptionReportCollection)
							sb.AppendFormat ("{0}Displaying first {1} items", Environment.NewLine, mMaxItemsToOutputInExceptionReportCollection);

						int count = 0;
						foreach (object value in col.Keys) {
							if (count >= mMaxItemsToOutputInExceptionReportCollection)
								break;

							sb.AppendFormat ("{0}\t{1}: {2}", Environment.NewLine, value, col[value]);
							count++;
						}
					}
										else if (objValue is string)
					{
						sb.AppendFormat ("{0}{1}: \"{2}\"", Environment.NewLine, pi.Name, (string)objValue);
					}
										else if (objValue is ICollection<char>)
					{
						string newValue = string.Empty;
						ICollection<char> col = objValue as ICollection<char>;
						// Rebuilds the characters as one string so they print as text rather than
						// as a collection of separate items.
						if (col.Count > 0)
						{
							char[] cols = new char[col.Count];
							col.CopyTo (cols, 0);
							newValue = new string (cols);
						}

						sb.AppendFormat ("{0}{1}: char[] \"{2}\"", Environment.NewLine, pi.Name, newValue);
					}
										else if (objValue is System.Collections.ICollection)
					{
						System.Collections.ICollection col = objValue as System.Collections.ICollection;
						sb.AppendFormat ("{0}{1}: ICollection ({2}) with {3} items", Environment.NewLine, pi.Name, objValue.GetType (), col.Count);

						if (col.Count > mMaxItemsToOutputInExceptionReportCollection)
							sb.AppendFormat ("{0}Displaying first {1} items", Environment.NewLine, mMaxItemsToOutputInExceptionReportCollection);

						int count = 0;
						foreach (object value in col)
						{
							if (count >= mMaxItemsToOutputInExceptionReportCollection)
								break;

							sb.AppendFormat ("{0}\t{1}", Environment.NewLine, value);
							count++;
						}
					}
					else
						sb.AppendFormat ("{0}{1}: {2}", Environment.NewLine, pi.Name, objValue);
				}

			return sb.ToString ();
		}

		//How many items to output in the NameValueCollections etc...
		const string MAX_ITEMS_TO_OUTPUT_IN_EXCEPTION_REPORT_COLLECTION_SETTING = "MaxItemsToOutputInExceptionReportCollection";
		/// <summary>
		/// Caps the number of collection entries printed per property in reflection reports.
		/// </summary>
		private const int DEFAULT_MAX_ITEMS_TO_OUTPUT_IN_EXCEPTION_REPORT_COLLECTION = 10;
		private static readonly int mMaxItemsToOutputInExceptionReportCollection = DEFAULT_MAX_ITEMS_TO_OUTPUT_IN_EXCEPTION_REPORT_COLLECTION;

		private const string FATAL_ERROR_CAPTION = "Fatal Application Error";
		private const string FATAL_ERROR_PREFACE = "A fatal application error has occurred:\n\n{0}";

		/// <summary>
		/// Evaluates to "Diagnostic", the prefix of every key in mDiagnosticInfo.
		/// </summary>
		private static readonly string mDiagnosticName = typeof (Diagnostic).Name;

		//Constants
		private const string TEXT_SEPARATOR = "*********************************************";
		private const int READER_WRITER_READ_TIMEOUT = 1500;
		private const int READER_WRITER_WRITE_TIMEOUT = 5000;
		private const int LOGLEVEL_READ_TIMEOUT = 1500;
		private const int LOGLEVEL_WRITE_TIMEOUT = 5000;
		#endregion

		//Information the Diagnostic class will need to pass to the Log File Writer
		private class LogEntryMessage
		{
			public PublishSource Source
			{
				get; set;
			}
		public TraceLevel MessageType
			{
				get; set;
			}
			public string Category {
				get; set;
			}
			public System.ComponentModel.IComponent Component
			{
				get; set;
			}
			public string Message
			{
				get; set;
			}
			public string LongMessage
			{
				get; set;
			}
			public string Tag
			{
				get; set;
			}
		}
	}
}
