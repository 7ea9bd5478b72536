/*
 * Reads the scheduler definitions XML from the all-users folder and turns it into
 * SessionConfiguration objects, each holding MatchSets of MatchControls with an optional control
 * action. LoadConfiguration walks the XML in three nested levels: every /Sessions/Session element,
 * then its MatchSet children, then their Match children, each with at most one Action. Every level
 * checks its attributes and throws ApplicationException naming the session, match set and control
 * where the bad value sits. Parsed sessions collect in Sessions, and the mLoaded flag makes later
 * calls do nothing once a full load has succeeded.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;

using Torrovio.RpaService.Common;

namespace Torrovio.RpaService.Scheduler.Configuration
{
  /// <summary>
  /// Contract for the step run on a matched control; the loader creates ActionSet for "set",
  /// ActionExecute for "execute" and ActionWait for "wait".
  /// </summary>
  public interface IControlAction
  {
    string Value { get; }
    bool Refresh { get; }
    void DoAction(AccessibleInfo control, string value);
  }

  /// <summary>
  /// Parsed case-insensitively from the Session 'type' attribute, so "server" and "SERVER" both
  /// give Server.
  /// </summary>
  public enum SessionType
  {
    Server,
    Desktop
  }

  /// <summary>
  /// Parsed case-insensitively from the Session 'userType' attribute; a missing attribute fails the
  /// parse and stops the load.
  /// </summary>
  public enum SessionUserType
  {
    Domain,
    Local
  }

  /// <summary>
  /// Parsed from the MatchSet 'mode' attribute, which has no default and must be present.
  /// </summary>
  public enum LogonMode
  {
    SignIn,
    Unlock,
    Disclaimer
  }

  /// <summary>
  /// Used for both the 'matchSuccess' and 'matchFailure' attributes of a MatchSet, and both are
  /// required.
  /// </summary>
  public enum MatchStatus
  {
    Continue,
    Stop
  }

  [DebuggerDisplay("Session Count = {Sessions.Count}")]
  public class SessionConfigurationManager
  {
    /// <summary>
    /// Set only at the end of a load that parsed every session, so a load that throws leaves it
    /// false and the next call reads the file again.
    /// </summary>
    private bool mLoaded;
    private const string CONFIG_FILE = @"RpaService\SchedulerDefinitions.xml";

    public SessionConfigurationManager()
    {
      // The 4 is only the starting capacity; the list grows as sessions are added.
      Sessions = new List<SessionConfiguration>(4);
    }

    public List<SessionConfiguration> Sessions { get; private set; }

    public void LoadConfiguration()
    {
      // A second call after a successful load returns at once and adds no duplicate sessions.
      if (mLoaded)
      {
        return;
      }

      var filenamePath = Path.Combine(AppSettings.AllUsersPath, CONFIG_FILE);
      // This check runs before the try block, so a missing file throws FileNotFoundException
      // without the error log written below.
      if (!File.Exists(filenamePath))
      {
        throw new FileNotFoundException("Session configuration - scheduler definitions file is not found.", filenamePath);
      }

      try
      {
        var doc = new XPathDocument(filenamePath);

        // Absolute path, so only Session elements directly under the Sessions root are read.
        var navigators = SerializationHelper.SelectNavigators(doc.CreateNavigator(), @"/Sessions/Session");
        if (navigators == null || navigators.Length == 0)
        {
          throw new ApplicationException("Session configuration - configuration error. No session found.");
        }

        foreach (var sessionNavigator in navigators)
        {
          var name = SerializationHelper.GetAttributeValue(sessionNavigator, "name", null);
          var version = SerializationHelper.GetAttributeValue(sessionNavigator, "version", null);
          var typeText = SerializationHelper.GetAttributeValue(sessionNavigator, "type", null);
          var userTypeText = SerializationHelper.GetAttributeValue(sessionNavigator, "userType", null);
          var waitText = SerializationHelper.GetAttributeValue(sessionNavigator, "wait", null);

          // validate mandatory attribs
          if (string.IsNullOrWhiteSpace(name))
          {
            throw new ApplicationException("Session configuration - Session 'name' value cannot be empty.");
          }
          // Only a missing attribute is rejected here; an empty version string passes.
          if (version == null)
          {
            throw new ApplicationException("Session configuration - Session [" + name + "] 'version' value cannot be empty.");
          }

          // Enum.TryParse also accepts numeric text, so type="1" yields Desktop.
          if (!Enum.TryParse(typeText, true, out SessionType type))
          {
            throw new ApplicationException("Session configuration - Session [" + name + "] 'type' value [" + typeText + "] is invalid.");
          }
          if (!Enum.TryParse(userTypeText, true, out SessionUserType userType))
          {
            throw new ApplicationException("Session configuration - Session [" + name + "] 'userType' value [" + userTypeText + "] is invalid.");
          }

          int wait = 0;
          // A missing or empty wait keeps 0; text such as "abc" or "1.5" fails int.TryParse and
          // throws.
          if (!string.IsNullOrEmpty(waitText) && !int.TryParse(waitText, out wait))
          {
            throw new ApplicationException("Session configuration - Session [" + name + "] 'wait' value [" + waitText + "] is invalid.");
          }

          var session = new SessionConfiguration(name, version, type, userType, wait);

          // match sets
          var mnavigators = SerializationHelper.SelectNavigators(sessionNavigator, "MatchSet");
          if (mnavigators == null || mnavigators.Length == 0)
          {
            throw new ApplicationException("Session configuration - Session [" + name + "] must have at least one MatchSet defined.");
          }

          foreach (var matchsetNavigator in mnavigators)
          {
            var matchsetName = SerializationHelper.GetAttributeValue(matchsetNavigator, "name", null);
            var modeText = SerializationHelper.GetAttributeValue(matchsetNavigator, "mode", null);
            var matchSuccessText = SerializationHelper.GetAttributeValue(matchsetNavigator, "matchSuccess", null);
            var matchFailureText = SerializationHelper.GetAttributeValue(matchsetNavigator, "matchFailure", null);
            var enabledText = SerializationHelper.GetAttributeValue(matchsetNavigator, "enabled", null);
            var matchsetWaitText = SerializationHelper.GetAttributeValue(matchsetNavigator, "wait", null);

            // validate mandatory attribs
            if (string.IsNullOrWhiteSpace(matchsetName))
            {
              throw new ApplicationException("Session configuration - Session [" + name + "] MatchSet 'name' value cannot be empty.");
            }
            if (!Enum.TryParse(modeText, true, out LogonMode mode))
            {
              throw new ApplicationException("Session configuration - Session [" + name + "] MatchSet [" + matchsetName + "] 'mode' value [" + modeText + "] is invalid.");
            }
            if (!Enum.TryParse(matchSuccessText, true, out MatchStatus matchSuccess))
            {
              throw new ApplicationException("Session configuration - Session [" + name + "] MatchSet [" + matchsetName + "] 'matchSuccess' value [" + matchSuccessText + "] is invalid.");
            }
            if (!Enum.TryParse(matchFailureText, true, out MatchStatus matchFailure))
            {
              throw new ApplicationException("Session configuration - Session [" + name + "] MatchSet [" + matchsetName + "] 'matchFailure' value [" + matchFailureText + "] is invalid.");
            }

            // Enabled defaults to true when the attribute is missing or empty; bool.TryParse takes
            // "true" or "false" in any case.
            bool enabled = true;
            if (!string.IsNullOrEmpty(enabledText) && !bool.TryParse(enabledText, out enabled))
            {
              throw new ApplicationException("Session configuration - Session [" + name + "] MatchSet [" + matchsetName + "] 'enabled' value [" + enabledText + "] is invalid.");
            }

            // Same rule as the session wait: empty means 0, non-integer text throws.
            int matchsetWait = 0;
            if (!string.IsNullOrEmpty(matchsetWaitText) && !int.TryParse(matchsetWaitText, out matchsetWait))
            {
              throw new ApplicationException("Session configuration -Session [" + name + "]  MatchSet [" + matchsetName + "] 'wait' value [" + matchsetWaitText + "] is invalid.");
            }

            var matchset = new MatchSet(matchsetName, mode, matchSuccess, matchFailure, enabled, matchsetWait);

            var cnavigators = SerializationHelper.SelectNavigators(matchsetNavigator, "Match");
            if (cnavigators == null || cnavigators.Length == 0)
            {
              throw new ApplicationException("Session configuration - Session [" + name + "] MatchSet [" + matchsetName + "] must have at least one control Match defined.");
            }

            // Controls are added in document order, which is the order MatchControls holds them
            // in.
            foreach (var controlNavigator in cnavigators)
            {
              var controlRoleText = SerializationHelper.GetAttributeValue(controlNavigator, "type", null);
              var controlName = SerializationHelper.GetAttributeValue(controlNavigator, "name", null);
              var controlOptionalText = SerializationHelper.GetAttributeValue(controlNavigator, "optional", null);

              // validate mandatory attribs
              if (string.IsNullOrWhiteSpace(controlName))
              {
                throw new ApplicationException("Session configuration - Session [" + name + "] MatchSet [" + matchsetName + "] Match 'name' value cannot be empty.");
              }

              // The Match 'type' attribute is parsed into the Windows Forms AccessibleRole enum,
              // ignoring case, so a name such as "pushbutton" matches PushButton.
              if (!Enum.TryParse(controlRoleText, true, out AccessibleRole role))
              {
                throw new ApplicationException("Session configuration - Session [" + name + "] MatchSet [" + matchsetName + "] Match [" + controlName + "] 'type' value [" + controlRoleText + "] is invalid.");
              }

              // Optional defaults to false, so every control is required unless the XML says
              // otherwise.
              bool controlOptional = false;
              if (!string.IsNullOrEmpty(controlOptionalText) && !bool.TryParse(controlOptionalText, out controlOptional))
              {
                throw new ApplicationException("Session configuration - Session [" + name + "] MatchSet [" + matchsetName + "] Match [" + controlName + "] 'optional' value [" + controlOptionalText + "] is invalid.");
              }

              // control action
              IControlAction action = null;
              var cactions = SerializationHelper.SelectNavigators(controlNavigator, "Action");
              if (cactions != null)
              {
                // More than one Action element under a single Match is rejected.
                if (cactions.Length > 1)
                {
                  throw new ApplicationException("Session configuration - Session [" + name + "] MatchSet [" + matchsetName + "] Match [" + controlRoleText + "] can only have action defined.");
                }

                var actionNavigator = cactions[0];
                var actionType = SerializationHelper.GetAttributeValue(actionNavigator, "type", null);
                var actionValue = SerializationHelper.GetAttributeValue(actionNavigator, "value", null);
                if (string.IsNullOrWhiteSpace(actionType))
                {
                  throw new ApplicationException("Session configuration - Session [" + name + "] MatchSet [" + matchsetName + "] Match [" + controlRoleText + "] has an invalid action defined.");
                }

                // Action type names are compared ordinally without case, so "SET" and "Set" both
                // pick ActionSet.
                if (actionType.Equals("set", StringComparison.OrdinalIgnoreCase))
                {
                  // The value is passed through as is and may be null when the attribute is
                  // missing.
                  action = new ActionSet(actionValue);
                }
                else if (actionType.Equals("execute", StringComparison.OrdinalIgnoreCase))
                {
                  action = new ActionExecute();
                }
                else if (actionType.Equals("wait", StringComparison.OrdinalIgnoreCase))
                {
                  // Here the value must be integer text; int.Parse throws on null or bad text, and
                  // the general catch below logs that and rethrows it.
                  action = new ActionWait(int.Parse(actionValue));
                }
                else
                {
                  throw new ApplicationException("Session configuration - Session [" + name + "] MatchSet [" + matchsetName + "] Match [" + controlRoleText + "] has an unknown action [" + actionType + "] defined.");
                }
              }

              var control = new MatchControl(role, controlName, controlOptional, action);
              matchset.MatchControls.Add(control);
            }

            session.MatchSets.Add(matchset);
          }

          // A session is added only after all of its match sets and controls have parsed.
          Sessions.Add(session);
          Loggers.Debug(string.Format("Session configuration - loaded session '{0}' version {1} {2} ({3})", session.Name, session.VersionString, session.Type, session.UserType));
        }

        mLoaded = true;
      }
      catch (XmlException e)
      {
        Loggers.Error("Session configuration - invalid XML found in scheduler definitions file '" + filenamePath + "'.", null);
        throw e;
      }
      catch (Exception e)
      {
        Loggers.Error("Session configuration - exception thrown while processing scheduler definitions file '" + filenamePath + "'.", null);
        throw e;
      }
    }
  }

}
