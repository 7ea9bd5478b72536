/*
 * Holds the fixed replies that the add-application capability shows the user, as compile-time
 * string constants. Plain messages are shown as they stand. The names ending in TEMPLATE contain
 * composite-format placeholders such as {0} and {1}, so callers fill them with string.Format, and
 * passing fewer arguments than placeholders throws a FormatException. Const values are copied into
 * calling assemblies at compile time, so editing a text here needs those callers rebuilt.
 */
namespace Torrovio.Autopilot.Design.Capabilities.AddApplication;

public static class AddApplicationResponses
{
    public const string NOTHING_TO_ADD = "Nothing to add.";
    public const string ADAPTER_CREATION_FAILED = "I can't help with this right now. Check the log for more details.";
    public const string ADD_DECLINED = "Ok, I won't add the application.";
    public const string WHAT_APPLICATION = "What application would you like to add?";
    public const string TEXT_SESSION_FILE = "I found a text application, but I need the session file to continue. What is the full path of the session file for this text application?";
    public const string TEXT_SESSION_FILE_SELECTION = "I found multiple possible session files. Which one should I use?";
    public const string TEXT_SESSION_FILE_NOT_FOUND = "I'm sorry, I couldn't find a valid session file. Cannot add the application.";
    public const string MULTIPLE_APPS = "Do you want to add one of these?";
    public const string TEXT_SESSION_FILE_CONFIRMATION_TEMPLATE = "I found session file '{0}'. Use this for the text application?";
    public const string APPLICATION_NOT_FOUND_TEMPLATE = "I'm sorry, but it looks like I'm unable to help with this. I can't find an application that matches '{0}'.";
    /// <summary>
    /// Takes a type word in {0} and the name in {1}; for example Format(APPLICATION_ADDED_TEMPLATE,
    /// "web", "Portal") gives "Added web application 'Portal'.".
    /// </summary>
    public const string APPLICATION_ADDED_TEMPLATE = "Added {0} application '{1}'.";
    public const string ADD_APP_CONFIRMATION_TEMPLATE = "Add {0} application '{1}' to the project?";
    public const string MANUAL_ADD_TYPE_TEMPLATE = "What type of application is '{0}'?";
    /// <summary>
    /// The argument order is the reverse of ADD_APP_CONFIRMATION_TEMPLATE: the name goes in {0} and
    /// the type word in {1}.
    /// </summary>
    public const string MANUAL_ADD_BROWSE_TEMPLATE = "I can't find the '{0}' {1} application. Will you find it for me?";
    public const string MANUAL_ADD_URL_TEMPLATE = "I can't find the '{0}' web application. Will you enter the URL for me?";
    public const string MANUAL_ADD_NOT_TEXT_APP = "The selected application does not appear to be a text emulator. No HLLAPI DLL was found.";
}
