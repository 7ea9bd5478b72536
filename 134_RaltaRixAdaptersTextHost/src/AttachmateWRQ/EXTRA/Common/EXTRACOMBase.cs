/*
 * Drives an EXTRA emulator session through late-bound COM calls and can also run the emulator's
 * desktop process. The Type objects for the System, Sessions and Session coclasses are resolved
 * from ProgIDs and cached statically for every instance, while each instance keeps its own System
 * and Session objects. InternalConnect opens the session file that GetSessionNameFromRegistry maps
 * from the short name and waits for it to connect; Hwnd, Visible and Disconnect then act on that
 * Session object. StartExtraProcess, GetProcessMainWindowHandle and StopExtraProcess manage a
 * separately launched executable. The connect, start, stop and disconnect entry points re-run
 * themselves on Synchronizer's thread when called from another thread.
 */
namespace RaltaRix.Adapters.Text.Host.AttachmateWRQ.EXTRA.Common
{
   #region Using Directives

   using System;
   using System.Reflection;
   using System.Runtime.InteropServices;
   using System.Threading;
   using System.Windows.Forms;
   using Microsoft.Win32;
   using RaltaRix.Adapters.Text.Host.WinHllapi;
   using RaltaRix.Diagnostics;
   using RaltaRix.Utility;
   using SD = System.Diagnostics;
   using RaltaRix.Adapters.Text.NativeClasses;
   using RaltaRix.Adapters.Text.Utilities;
   using Torrovio.Interop;

   #endregion

   public class EXTRACOMBase : NativeSession
   {
      #region Static members

      /// <summary>
      /// Resolved by InternalConnect, or on its own by GetExecutablePath; it is shared by all
      /// instances, so later connects in the process skip the ProgID lookup.
      /// </summary>
      protected static Type mExtraSystemType;

      /// <summary>
      /// Late-binding target for every call made on mExtraSessionInstance: WindowHandle, Visible,
      /// Connected and Close.
      /// </summary>
      protected static Type mExtraSessionType;

      /// <summary>
      /// Used only to call Open on the collection returned by the System object's Sessions member.
      /// </summary>
      protected static Type mExtraSessionsType;

      #endregion

      #region Member variables

      /// <summary>
      /// Set by InternalConnect from Sessions.Open and cleared by InternalDisconnect and
      /// StopExtraProcess; while it is null, Hwnd returns zero and Visible returns false.
      /// </summary>
      protected object mExtraSessionInstance;

      /// <summary>
      /// Each InternalConnect and GetExecutablePath call replaces this with a fresh instance;
      /// disconnect and stop clear it.
      /// </summary>
      protected object mExtraSystemInstance;

      #endregion

      #region Construction

      /// <summary>
      /// Initializes a new instance of the <see cref="EXTRACOMBase" /> class.
      /// </summary>
      /// <param name="shortName">Name of the short.</param>
      public EXTRACOMBase(HostSessionId shortName) : base()
      {
         // The short name is the key that GetSessionNameFromRegistry matches against the second
         // comma-separated field of each configured-session value.
         mShortName = shortName;
      }

      /// <summary>
      /// Initializes a new instance of the <see cref="EXTRACOMBase" /> class.
      /// </summary>
      /// <param name="screenDefinition">The screen definition.</param>
      /// <param name="supportsAsyncNotfication">if set to <c>true</c> [supports async notfication].</param>
      /// <param name="shortName">Name of the short.</param>
      public EXTRACOMBase(
         TextScreenDefinition screenDefinition,
         bool supportsAsyncNotfication,
         HostSessionId shortName)
         : base(screenDefinition, supportsAsyncNotfication)
      {
         mShortName = shortName;
      }

      #endregion Construction

      #region Private member variables

      /// <summary>
      /// Filled on the first GetProcessMainWindowHandle call; once it is non-zero, it is returned
      /// without another lookup.
      /// </summary>
      private IntPtr mExtraProcessWindowHandle = IntPtr.Zero;

      #endregion

      #region Public properties
      /// <summary>
      /// Gets the short name.
      /// </summary>
      /// <value>The short name.</value>
      public virtual HostSessionId ShortName { get { return mShortName; } }

      /// <summary>
      /// Gets the hwnd.
      /// </summary>
      /// <value>The hwnd.</value>
      public override IntPtr Hwnd
      {
         get
         {
            // With no Session object there is nothing to query, so the handle is zero.
            if (mExtraSessionType != null && mExtraSessionInstance != null)
            {
               // Under v7.1, the Sessions.Session object has no property 'WindowHandle'  Prior to v7.1, behavior may have been
               // undefined, i.e., this property may throw an exception.
               try
               {
                  // The property is read through InvokeMember because the Session object is known
                  // only by ProgID; its integer value becomes the handle.
                  int handle = (int) mExtraSessionType.InvokeMember(
                     "WindowHandle",
                     BindingFlags.GetProperty,
                     null,
                     mExtraSessionInstance,
                     null);

                  return handle == 0 ? IntPtr.Zero : new IntPtr(handle);
               }
               catch (COMException e)
               {
                  // Only the missing-member case is traced, but any COMException yields a zero
                  // handle; other exception types reach the caller.
                  if (e.Message.ToLower().StartsWith("unknown name"))
                     Diagnostic.TraceInfo(
                        TraceCategory.TEXT,
                        Adapter,
                        null,
                        "Unable to locate property 'WindowHandle' in EXTRA Session COM object.  Emulator control functions (minimize, maximize, etc.) are not available for this adapter.  This is normal for EXTRA version 7.1 and earlier");

                  return IntPtr.Zero;
               }                
            }
            else
               return IntPtr.Zero;
         }
      }

      /// <summary>
      /// Gets or sets a value indicating whether [visible].
      /// </summary>
      /// <value><c>true</c> if [visible]; otherwise, <c>false</c>.</value>
      public bool Visible
      {
         get
         {
            bool isVisible;
            if (mExtraSessionType != null && mExtraSessionInstance != null)
            {
               try
               {
                  // Convert.ToBoolean accepts the COM value whether it comes back as a bool or a
                  // number, so a non-zero integer reads as true.
                  isVisible = Convert.ToBoolean(mExtraSessionType.InvokeMember("Visible",
                     BindingFlags.GetProperty, null, mExtraSessionInstance, null));
               }
               catch (COMException e)
               {
                  // As with Hwnd, any COMException reads as not visible, and only the unknown-name
                  // case is traced.
                  if (e.Message.ToLower().StartsWith("unknown name"))
                     Diagnostic.TraceInfo(
                        TraceCategory.TEXT,
                        Adapter,
                        null,
                        "Unable to locate property 'Visible' in EXTRA Session COM object");

                  isVisible = false;          
               } 
            }
            else
               return false;
            return isVisible;
         }
         set
         {
            if (mExtraSessionType != null && mExtraSessionInstance != null)
            {
               // Under v7.1, the Sessions.Session object has no property 'Visible'  Prior to v7.1, behavior may have been
               // undefined, i.e., this property may throw an exception.
               try
               {
                  // The flag is sent as integer 1 or 0; a COMException is swallowed, so a failed
                  // set is visible only through the unknown-name trace.
                  int visibleParameter = value ? 1 : 0;
                  mExtraSessionType.InvokeMember(
                     "Visible", BindingFlags.SetProperty, null, mExtraSessionInstance, new object[] { visibleParameter });
               }
               catch (COMException e)
               {
                  if (e.Message.ToLower().StartsWith("unknown name"))
                     Diagnostic.TraceInfo(
                        TraceCategory.TEXT,
                        Adapter,
                        null,
                        "Unable to locate property 'Visible' in EXTRA Session COM object");               
               }                               
            }
         }
      }
      #endregion Public properties

      #region Public virtual functions
      /// <summary>
      /// Internals the connect.
      /// </summary>
      public override void InternalConnect()
      {
         // From another thread, the call is re-run synchronously on Synchronizer's thread and this
         // invocation returns, so the COM objects are created on that thread.
         if (Synchronizer.InvokeRequired)
         {
            Synchronizer.Invoke(new System.Windows.Forms.MethodInvoker(this.InternalConnect), null);
            return;
         }
     
         // Create COM objects using reflection
         if (mExtraSystemType == null || mExtraSessionsType == null || mExtraSessionType == null)
         {
            mExtraSystemType = Type.GetTypeFromProgID("EXTRA.System");
            mExtraSessionsType = Type.GetTypeFromProgID("EXTRA.Sessions");
            mExtraSessionType = Type.GetTypeFromProgID("EXTRA!.Session.1");

            if (mExtraSystemType == null)
               throw new Exception("Can't locate EXTRA System, Sessions or Session coclass in registry");
         }

         // Every connect makes a new System object, replacing any left by GetExecutablePath.
         mExtraSystemInstance = Activator.CreateInstance(mExtraSystemType);

         if (mExtraSystemInstance == null)
            throw new Exception("Can't create instance of EXTRA System coclass");

         // Invoke the Sessions member
         object sessionsObject = mExtraSystemType.InvokeMember("Sessions",
            BindingFlags.InvokeMethod, null, mExtraSystemInstance, null);

         // Create the Session instance
         mExtraSessionInstance = mExtraSessionsType.InvokeMember("Open",
            BindingFlags.InvokeMethod, null, sessionsObject, new object[] { GetSessionNameFromRegistry() });

         // Set visible (no effect for Extra 7.1, see http://support.attachmate.com/kb/getdoc.do?docId=12864)
         mExtraSessionType.InvokeMember("Visible",
            BindingFlags.SetProperty, null, mExtraSessionInstance, new object[] { 1 });

         // Polls Connected up to five times with a one-second sleep between checks, and ends
         // without error if the session never connects. count records the sleeps taken: 0 when
         // connected on the first check, 2 when connected on the third, 5 on timeout.
         int count = 0;
         for (; count < 5; count++)
         {
            if ((bool)mExtraSessionType.InvokeMember("Connected",
               BindingFlags.GetProperty, null, mExtraSessionInstance, null))
               break;
            Thread.Sleep(1000);
         }

         // The session name is read from the registry again for the log rather than reused from
         // the Open call.
         Diagnostic.TraceInfo(
            TraceCategory.TEXT,
            Adapter,
            null,
            String.Format("Extra Session started [wait={0}] [name={1}]", count, GetSessionNameFromRegistry()));                  
      }

      public  void StartExtraProcess()
      {
         if (Synchronizer.InvokeRequired)
         {
            Synchronizer.Invoke(new System.Windows.Forms.MethodInvoker(this.StartExtraProcess), null);
            return;
         }     
         Diagnostic.TraceInfo(TraceCategory.TEXT, Adapter, null,
             String.Format("Starting [{0}] using session [{1}]", GetExecutablePath (), GetSessionNameFromRegistry()));

         // Launches the executable path that the System object reports and passes the configured
         // session file name as the argument string.
         SD.ProcessStartInfo startInfo = new SD.ProcessStartInfo(GetExecutablePath(), GetSessionNameFromRegistry());

         startInfo.UseShellExecute = true;

         mExtraProcess = SD.Process.Start(startInfo);
         // Waits up to 10 seconds for the new process to become idle for input, then pauses a
         // further fixed 1.5 seconds before returning.
         mExtraProcess.WaitForInputIdle(10000);

         Diagnostic.TraceInfo(TraceCategory.TEXT, Adapter, null, "Extra process has started");         

         //wait for a peiod
         System.Threading.Thread.Sleep(1500);
         
      }

      public nint GetProcessMainWindowHandle()
      {
         // Expects StartExtraProcess to have set mExtraProcess;
         // UtilitiesInterop.GetVisibleMainWindow is asked once for that process ID and the result
         // is cached.
         if (mExtraProcessWindowHandle == IntPtr.Zero)
            mExtraProcessWindowHandle = UtilitiesInterop.GetVisibleMainWindow((uint)mExtraProcess.Id);

         return mExtraProcessWindowHandle;
      }

      public void StopExtraProcess()
      {
         if (Synchronizer.InvokeRequired)
         {
            Synchronizer.Invoke(new System.Windows.Forms.MethodInvoker(StopExtraProcess), null);
            return;
         }
         try
         {
            // Nothing is done to the process when none was started or it has already exited, but
            // the finally block still drops the COM references.
            if (mExtraProcess != null && !mExtraProcess.HasExited)
            {
               Diagnostic.TraceInfo(TraceCategory.TEXT, Adapter, null, "Stopping Extra process");
               // The process is first asked to close its main window, and is killed only if it has
               // not exited after 10 seconds.
               mExtraProcess.CloseMainWindow();
               if (!mExtraProcess.WaitForExit(10000))
               {
                  Diagnostic.TraceInfo(TraceCategory.TEXT, Adapter, null, "Extra process has not stopped within 10 seconds.  Killing.");
                  mExtraProcess.Kill();
               }
               Diagnostic.TraceInfo(TraceCategory.TEXT, Adapter, null, "Stopped Extra process");
               mExtraProcess.Close();
               mExtraProcess.Dispose();
            }
         }
         catch
         {
            // Any failure, including one from Kill or Close, is logged without details and not
            // rethrown.
            Diagnostic.TraceInfo(TraceCategory.TEXT, Adapter, null, "Exception stopping Extra process");
         }
         finally
         {
         // Both COM references are cleared even on failure; the static Type objects stay cached
         // for the next connect.
         mExtraSessionInstance = null;
         mExtraSystemInstance = null;
         }
      }

      protected internal virtual void InternalDisconnect()
      {
         if (Synchronizer.InvokeRequired)
         {
            Synchronizer.Invoke(new System.Windows.Forms.MethodInvoker(InternalDisconnect), null);
            return;
         }
         try
         {
            // Close is sent only when a session is open; errors from it are ignored and the
            // reference is cleared regardless, so this COM step never throws.
            if (mExtraSessionInstance != null)
            {
               mExtraSessionType.InvokeMember("Close",
                  BindingFlags.InvokeMethod, null, mExtraSessionInstance, null);
            }
         }
         catch { }
         finally
         {
            mExtraSessionInstance = null;
         }

         // Only the System reference is dropped; a process started by StartExtraProcess keeps
         // running until StopExtraProcess is called.
         mExtraSystemInstance = null;
      }

      /// <summary>
      /// Set only by StartExtraProcess and read by GetProcessMainWindowHandle and StopExtraProcess.
      /// </summary>
      private SD.Process mExtraProcess;
      

      /// <summary>
      /// Disconnects this instance.
      /// </summary>
      public override void Disconnect()
      {
         // The COM session is closed before the base class runs its own disconnect.
         InternalDisconnect();
         base.Disconnect();    
      }
      #endregion Public virtual functions

      #region Public functions

      public override IntPtr GetApplicationHwnd()
      {
         // Same value as Hwnd, so it is zero when no session is open or the WindowHandle property
         // cannot be read.
         return Hwnd;
      }
      #endregion Public functions

      #region Internal functions

      /// <summary>
      /// Gets the name of the session from registry.
      /// </summary>
      internal string GetSessionNameFromRegistry()
      {
         RegistryKey userKey;

         // The WorkstationUser key under HKLM must exist; its HLL_SessionKey value chooses which
         // hive holds the configured sessions, and a missing key or value throws.
         RegistryKey regKey = Registry.LocalMachine.OpenSubKey(
            @"SOFTWARE\Attachmate\EXTRA!\WorkstationUser");

         if (regKey != null)
         {
            // Get the value 'HLL_SessionKey' which will have value of either "HKEY_CURRENT_USER" or
            // "HKEY_LOCAL_MACHINE".  One definition is present for all users, whereas other is session-specific
            object userKeyValue = regKey.GetValue("HLL_SessionKey");
            if (userKeyValue != null)
            {
               // Only the exact string "HKEY_LOCAL_MACHINE" selects HKLM; any other string,
               // including a different case, selects HKCU.
               if ((string)userKeyValue == "HKEY_LOCAL_MACHINE")
               {
                  userKey = Registry.LocalMachine;
               }
               else
               {
                  userKey = Registry.CurrentUser;
               }
            }
            else
               throw new Exception("Unable to locate value HLL_SessionKey in HKLM\\SOFTWARE\\Attachmate\\EXTRA!\\WorkstationUser. Verify that Attachmate EXTRA or myEXTRA is correctly installed");
         }
         else
            throw new Exception("Unable to locate key WorkstationUser in HKLM\\SOFTWARE\\Attachmate\\EXTRA!. Verify that Attachmate EXTRA or myEXTRA is correctly installed");

         // The same relative path is opened in the chosen hive; if it is missing, the method falls
         // through to the not-found exception.
         RegistryKey moddedRegKey = userKey.OpenSubKey(
            @"SOFTWARE\Attachmate\EXTRA!\WorkstationUser\ConfiguredSessions");

         if (moddedRegKey != null)
         {
            // Enumerate value names under key
            foreach (string valueName in moddedRegKey.GetValueNames())
            {
               object valueObject = moddedRegKey.GetValue(valueName);
               // In this case value already is string type, but call wrappers in case situation changes in the future
               if (valueObject != null && valueObject is string)
               {
                  string valueString = (string)valueObject;
                  string[] valueComponents = valueString.Split(new char[] { ',' });
                  if (valueComponents.Length > 1 && valueComponents[1] != null)
                  {
                     if (valueComponents[1].ToLower().Trim() == mShortName.ToString().ToLower().Trim())
                     {
                        return valueComponents[0].Trim();
                     }
                  }
               }
            }
         }
            // Reached when the ConfiguredSessions key is absent or no value matches; the message
            // includes the short name.
            throw new Exception(
               string.Format(
                  "Unable to locate value in Windows Registry mapping session ID {0} to a session file name.  Confirm whether Attachmate HLLAPI settings are global for all users or local to the current user, and verify that the session short name is mapped to a session file",
                  mShortName));

      }

      /// <summary>
      /// Gets the full path of the EXTRA executable from the System object.
      /// </summary>
      internal string GetExecutablePath()
      {
         // Resolves only the System type when it is not cached yet, leaving the Sessions and
         // Session types to InternalConnect.
         if (mExtraSystemType == null)
         {
            mExtraSystemType = Type.GetTypeFromProgID("EXTRA.System");

            if (mExtraSystemType == null)
               throw new Exception("Can't locate EXTRA System, Sessions or Session coclass in registry");
         }

         // Creates a new System object on every call and stores it in mExtraSystemInstance,
         // replacing any existing one.
         mExtraSystemInstance = Activator.CreateInstance(mExtraSystemType);

         if (mExtraSystemInstance == null)
            throw new Exception("Can't create instance of EXTRA System coclass");

         // FullName is read with a method-invoke binding, and its result is cast to string as the
         // executable path.
         object fullName = mExtraSystemType.InvokeMember("FullName",
            BindingFlags.InvokeMethod, null, mExtraSystemInstance, null);

         return (string)fullName;
      }
      #endregion Internal functions

      #region Protected member variables
      /// <summary>
      /// Assigned only by the constructors.
      /// </summary>
      protected HostSessionId mShortName;
      #endregion Protected member variables
   }
}
