/*
 * Reads and writes a trace-option bit mask stored as an integer value under a local-machine
 * registry key, and parses command-line text that turns single bits on or off. SetTraceOptions
 * starts from the stored mask and applies each option=value pair through GetTraceOption and
 * UpdateOptionFlags. Only if at least one pair parsed does it write the mask back and print the
 * resulting state. After a successful write it sets a named event for every BrowserType, so any
 * process waiting on one of those names is woken. GetCurrentOptions and LogTraceOptions are public
 * for other callers that read or report the mask.
 */
using Microsoft.Win32;
using RaltaRix.Adapters.Web.Universal.Service;
using Torrovio.Web.MessagingHost.Messaging;
using System;
using System.Threading;

namespace Torrovio.Web.MessagingHost
{
  /// <summary>
  /// Support for tracing options setable via registry and command line  
  /// </summary>
  public class TraceOptions
  {
    private const string ClassName = nameof(TraceOptions);

    private const string OPTION_TRACE = "trace";
    private const string OPTION_CONSOLE = "console";
    private const string OPTION_DEBUG = "debug";
    private const string SHOW_HELP = "help";
    private const string SHOW_STATUS = "status";

    /// <summary>
    /// Name of registry key to read trace value 
    /// </summary>
    private const string REGKEY_TRACE_OPTION = "TraceOption";
    /// <summary>
    /// Path under HKEY_LOCAL_MACHINE of RegKey 
    /// </summary>
    private const string REGKEY_LOCATION = @"Software\Torrovio\Extension";
    /// <summary>
    /// Set the trace options 
    /// </summary>
    /// <param name="traceArgOptions">String containing the options using the syntax of option=value seperated by ','.</param>
    /// <remarks>
    /// The syntax for traceArg is option=value[,option=value]*
    ///      option - either trace, console or debug
    ///      value  - either 0 (off) or 1(on)
    ///        
    /// For example, the following would turn on tracing to the console and send log messages
    ///   /tracing trace=1,console=1
    /// Or to turn off tracing in both cases
    ///   /tracing trace=0,console=0
    /// </remarks>
    public static void SetTraceOptions(string traceArgOptions)
    {
      const string methodName = ClassName + ".SetTraceOptions";

      // Set when any pair's value parses as an integer, even if the resulting mask equals the
      // stored one; it alone decides whether the registry is written.
      bool registryChanged = false;
      // get original trace flags 
      TraceOptionFlag? currentOptions = GetCurrentOptions();
      // Starts from None when the registry holds no readable value, so the first write contains
      // only the bits named on this command line.
      TraceOptionFlag traceValue = TraceOptionFlag.None;
      if (currentOptions.HasValue)
      {
        traceValue = currentOptions.Value;
      }
      // For options in the form of option=value, separated by ','
      foreach (string option in traceArgOptions.Split(','))
      {
        // Empty entries come from leading, trailing or doubled commas, as in "trace=1,,console=1",
        // and are skipped.
        if (!string.IsNullOrEmpty(option))
        {
          // Splitting on '=' means "status" with no '=' yields one token and is ignored, while
          // "status=" yields an empty second token; anything after a second '=' is dropped.
          string[] tokens = option.Split('=');
          if (tokens.Length > 1)
          {
            // Process if we have an option and either a value or just show status
            if (!(string.IsNullOrEmpty(tokens[1])))
            {
              // Example: "trace=1,console=0" sets SendTraceMessage and clears LogTraceToConsole on
              // traceValue, and both pairs mark the registry as changed.
              if (GetTraceOption(tokens[0].ToLower(), tokens[1], ref traceValue))
              {
                registryChanged = true;
              }
            }
            else if (tokens[0].ToLower() == SHOW_STATUS)
            {
              // Status reports the mask as read at entry, before any pairs earlier in the same
              // argument were applied.
              if (currentOptions == null)
              {
                Console.WriteLine(methodName + ": No trace options have been set");
              }
              else
              {
                LogTraceOptions(methodName, false, currentOptions.Value, null);
              }
            }          
          }
        } 
      }
      // options have changed, so update registry key with new setting
      if (registryChanged && TrySetRegistryKey(traceValue))
      {
        // Passing no original mask prints the enabled or disabled state of every flag rather than
        // just the changes.
        LogTraceOptions(methodName, false, traceValue, null);
        // Need to fire the event for each BrowserType  
        foreach (BrowserType browserType in Enum.GetValues(typeof(BrowserType)))
        {
          // Every BrowserType name is signalled because all of them share the single registry
          // value just written.
          FireTracingEvents(browserType);
        }
      }
    }

    /// <summary>
    /// Get the name of the tracing event for the given browser type
    /// </summary>
    /// <param name="browserType">Browser type</param>
    /// <returns>Event name</returns>
    public static string GetTracingEventName(BrowserType browserType)
    {
      string eventName = "Torrovio_Browser_Tracing_Event";
      // Yields the enum member name, an underscore, then the fixed suffix; FireTracingEvents opens
      // events by exactly this name.
      return string.Format("{0}_{1}", browserType, eventName);
    }

    /// <summary>
    /// Get all current trace flags from the registry 
    /// </summary>
    /// <returns>Nullable list of flags</returns>
    public static TraceOptionFlag? GetCurrentOptions(bool traceExceptions = false, bool traceIfKeyMissing = false)
    {
      const string methodName = ClassName + ".GetCurrentOptions";
      // Stays null for a missing key, a missing value, a value that is not an integer, or any
      // exception, so callers can't tell these cases apart by the result.
      TraceOptionFlag? currentOptions = null;

      RegistryKey key = null;

      try
      {
        // Opened read-only; writes go through TrySetRegistryKey instead.
        key = Registry.LocalMachine.OpenSubKey(REGKEY_LOCATION);

        if (key == null)
        {
          if (traceIfKeyMissing)
          {
            Tracing.TraceError(methodName, "Unable to open registry key {0}", REGKEY_LOCATION);
          }
        }
        else
        {
          object traceKey = key.GetValue(REGKEY_TRACE_OPTION);

          if (traceKey == null)
          {
            if (traceIfKeyMissing)
            {
              Tracing.TraceError(methodName, "No value for {0} found using registry key {1}", REGKEY_TRACE_OPTION, REGKEY_LOCATION);
            }
          }
          else
          {
            int value;
            // The value is written as an int, but going through ToString also accepts a string
            // value holding digits; any integer is cast, even one with bits no flag defines.
            if (int.TryParse(traceKey.ToString(), out value))
            {
              currentOptions = (TraceOptionFlag)value;
            }
          }
        }
      }
      catch (Exception ex)
      {
        // Exceptions are never rethrown here; the flag picks whether they go to the tracing output
        // with full details or only a one-line console message.
        if (traceExceptions)
        {
          Tracing.TraceError(methodName, "{0} reading registry key {1}", ex.GetType(), REGKEY_LOCATION);
          Tracing.TraceException(ex);
        }
        else
        {
          Console.WriteLine($"{methodName} {ex.GetType()} reading registry key {REGKEY_LOCATION}");
        }
      }
      finally
      {
        // Closing in finally releases the key whether or not reading threw.
        key?.Close();
      }
      return currentOptions;
    }

    /// <summary>
    /// Log all the current tracing options to trace or console 
    /// </summary>
    /// <param name="methodName">Calling method for tracing</param>
    /// <param name="logToTrace">If true log to trace otherwise console</param>
    /// <param name="currentOptions">Current trace value</param>
    /// <param name="originalOptions">Original trace value</param>
    public static void LogTraceOptions(string methodName, bool logToTrace, TraceOptionFlag currentOptions, TraceOptionFlag? originalOptions = null)
    {
      // Get all the flag values 
      Array allValues = Enum.GetValues(typeof(TraceOptionFlag));
      // iterate over the Flag values
      foreach (TraceOptionFlag anOption in allValues)
      {
        // Skip None params
        if (anOption != TraceOptionFlag.None)
        {
          string statusMessage = null;
          // If there were no originalOptions, get status for all values
          if (originalOptions == null)
          {
            statusMessage = $"{anOption} is currently {((currentOptions & anOption) == anOption ? "enabled" : "disabled")}";
          }
          // otherwise if it changed then log the change
          else if (((int)currentOptions & (int)anOption) != ((int)originalOptions.Value & (int)anOption))
          {
            statusMessage = $"{anOption} has been {((currentOptions & anOption) == anOption ? "enabled" : "disabled")}";
          }
          // if there is a status message 
          if (statusMessage != null)
          {
            // log either to trace or to console
            if (logToTrace)
            {
              // SetTraceOptions always passes false for logToTrace, so its output goes to the
              // console.
              Tracing.TraceInfo(methodName, statusMessage);
            }
            else
            {
              Console.WriteLine(statusMessage);
            }
          }
        }
      }
    }

    /// <summary>
    /// Parse the trace option string for the trace option 
    /// </summary>
    /// <param name="traceOptionString">Trace startup parameter either trace, console or debug or help</param>
    /// <param name="traceValueString">Value for parameter 0 (disabled) or 1 (enabled)</param>
    /// <param name="optionFlags">Ref to option flags where new value will be set</param>
    /// <returns>True if flags are updated</returns>
    private static bool GetTraceOption(string traceOptionString, string traceValueString, ref TraceOptionFlag optionFlags)
    {
      const string methodName = ClassName + ".GetTraceOption";
      bool updated = false;

      // The caller has already lower-cased the name, so matching against the lower-case constants
      // is case-insensitive.
      switch (traceOptionString)
      {
        // Show help infformation 
        case SHOW_HELP:
          // Help only prints and leaves updated false, so it never causes a registry write.
          Console.WriteLine("");
          Console.WriteLine("Syntax: " + traceValueString + " (trace | console | debug) (0 | 1)");
          break;

        // Support for enable/disable all trace with or without message logging
        case OPTION_TRACE:
          updated = UpdateOptionFlags(TraceOptionFlag.SendTraceMessage, traceValueString, ref optionFlags);
          break;

        // Support for echoing trace data to the console 
        case OPTION_CONSOLE:
          updated = UpdateOptionFlags(TraceOptionFlag.LogTraceToConsole, traceValueString, ref optionFlags);
          break;

        // Support for trace information for debugging
        case OPTION_DEBUG:
          updated = UpdateOptionFlags(TraceOptionFlag.DebugTrace, traceValueString, ref optionFlags);
          break;

        default:
          // Unknown names are reported to the console and leave the flags unchanged.
          Console.WriteLine($"{methodName}: " + traceOptionString + " not valid. Specify trace or console or debug");
          break;
      }
      return updated;
    }

    /// <summary>
    /// Update the option flags for the specific value of trace 
    /// </summary>
    /// <param name="traceOption">Specific option</param>
    /// <param name="traceValueString">Value either 0 (disabled) or 1 (enabled)</param>
    /// <param name="optionFlags">Ref of flags to update</param>
    /// <returns>True if updated</returns>
    private static bool UpdateOptionFlags(TraceOptionFlag traceOption, string traceValueString, ref TraceOptionFlag optionFlags)
    {
      // A non-integer value such as "on" leaves the flags alone and reports no update.
      bool updated = false;
      // try to parse the argument value as integer and if we have a value
      if (int.TryParse(traceValueString, out int value))
      {
        // indicate a change will be made
        updated = true;
        // if zero then clear the flag
        if (value == 0)
        {
          // Zero clears the bit and any other integer, negative included, sets it; with
          // SendTraceMessage|LogTraceToConsole and "console=0" only SendTraceMessage remains.
          optionFlags &= (~traceOption);
        }
        // if non-zero then set the flag
        else
        {
          optionFlags |= traceOption;
        }
      }
      return updated;
    }

    /// <summary>
    /// Create a new registry key at HKEYLOCALMACHINE/REGKEY_LOCATION setting the key value to traceValue
    /// </summary>
    /// <param name="traceValue">Flag options to set</param>
    /// <returns>True if set</returns>
    private static bool TrySetRegistryKey(TraceOptionFlag traceValue)
    {
      const string methodName = ClassName + ".TrySetRegistryKey";
      bool keySet = false;
      // create the registry key (doesn't exist by default)
      RegistryKey key = null;
      try
      {
        // CreateSubKey opens the key for writing if it already exists and creates it otherwise;
        // either way it needs rights to HKEY_LOCAL_MACHINE.
        key = Registry.LocalMachine.CreateSubKey(REGKEY_LOCATION);

        if (key != null)
        {
          // Set the tracing flag for the extension
          key.SetValue(REGKEY_TRACE_OPTION, (int)traceValue);
          // key has been set
          keySet = true;
        }
      }
      catch (UnauthorizedAccessException)
      {
        // A permission failure is reported and swallowed, returning false so SetTraceOptions skips
        // the status print and the events.
        Console.WriteLine($"{methodName}: user not authorized to update Registry.LocalMachine. Run with admin privileges.");
      }
      catch (Exception ex)
      {
        // Any other failure is printed and rethrown, so it propagates out of SetTraceOptions.
        Console.WriteLine($"{methodName}: {ex.GetType()} creating registry key. {ex.Message}");
        // indicate that rethrow is expected 
        throw;
      }
      finally
      {
        key?.Close();
      }
      // return if key updated
      return keySet;
    }

    private static void FireTracingEvents(BrowserType browserType)
    {
      const string methodName = ClassName + ".FireTracingEvents";

      string torrovioEventName = GetTracingEventName(browserType);
      try
      {   
        // OpenExisting throws WaitHandleCannotBeOpenedException when no event of that name exists,
        // which is caught below and ignored.
        EventWaitHandle handle = EventWaitHandle.OpenExisting(torrovioEventName);
        // Setting the event wakes whatever waits on that name; nothing but the signal is passed.
        handle.Set();
      }
      catch(WaitHandleCannotBeOpenedException) { }
      catch (Exception ex)
      {
        // Other errors are rethrown, which ends the loop in SetTraceOptions before the remaining
        // browser types are signalled.
        Console.WriteLine($"{methodName}: {ex.GetType()} opening event {torrovioEventName}. {ex.Message}");
        // indicate that rethrow is expected 
        throw;
      }
    }
  }
}
