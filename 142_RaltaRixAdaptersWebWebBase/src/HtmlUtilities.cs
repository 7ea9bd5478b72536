/*
 * Collects static helpers shared by the web adapter: classifying exceptions by walking their
 * inner-exception chain, tracing and publishing them, parsing enums, colours, URLs and
 * interrogation JSON, and lazily creating per-adapter services. GetBrowserRegistry and
 * GetUniversalHtmlMatchingService each store one instance in the adapter's service container, so
 * later calls reuse it, and the second also wires up X-ray support the first time it runs.
 * MatchChildControls walks a control tree recursively, asks the matching service to match controls
 * that are uncreated or keyed clones, and uses IsIgnorableWebException to skip only the children
 * whose exceptions are classed as ignorable. The legacy checks decide whether a control type
 * belongs to none of the listed web control families.
 */
using System;
using Torrovio.Remoting;
using RaltaRix.Diagnostics;
using RaltaRix.Adapters.Virtual.VirtualTargets;
using System.Drawing;
using System.Collections.Generic;
using Newtonsoft.Json;
using RaltaRix;
using RaltaRix.Adapters;
using RaltaRix.Design;
using RaltaRix.Adapters.Xray;
using System.Linq;
using System.Runtime.CompilerServices;
using RaltaRix.Adapters.Web.WebBase.Controls.Dialogs;
using RaltaRix.Adapters.Web.WebBase.Controls;
using Torrovio.Xray;
using Torrovio.Xray.Service;
using RaltaRix.Services;
using RaltaRix.Adapters.Web.WebBase.Targets;

namespace RaltaRix.Adapters.Web.WebBase
{
    public class HtmlUtilities
    {

			#region Private Variables

        // Webkit Cross-Browser incompatability handling
        private static String DOCUMENT_DESTROYED_EXCEPTION = "DOCUMENT_DESTROYED_EXCEPTION";
        private static String DOCUMENT_NOT_AVAILABLE = "DOCUMENT_NOT_AVAILABLE";
        /// <summary>
        /// Public unlike its neighbours, so code outside this class can reach it; it is also one of
        /// the ignorable strings below.
        /// </summary>
        public static String DOCUMENT_STILL_LOADING_EXCEPTION = "DOCUMENT_STILL_LOADING_EXCEPTION";

        // Firefox Cross-Browser incompatability handling
        private static String DEAD_OBJECT_EXCEPTION = "can't access dead object";
        /// <summary>
        /// All these fragments are matched as substrings, so they only need to appear somewhere in
        /// an exception message.
        /// </summary>
        private static String NOT_FOUND_IN_MAP_EXCEPTION = "not found in map";

        // All browsers
        private static String TIMEOUT_WAITING_EXCEPTION = "timeout waiting for reply";
        /// <summary>
        /// Unlike the strings above, these two are not in the ignorable list; only
        /// IsTimeoutException and IsMethodNotFoundException look for them, and both match without
        /// regard to case.
        /// </summary>
        private static String METHOD_NOT_FOUND_EXCEPTION = "not found for translator";

        /// <summary>
        /// A single process-wide lock serialises every call to GetUniversalHtmlMatchingService
        /// across all adapters, so the service, the X-ray provider and the availability event are
        /// each set up only once.
        /// </summary>
        private static object sGetUniversalHtmlMatchingServiceLock = new object();
        private static String ClassName = "HtmlUtilities";

        // Exception Text that will be Ignored by Adapter and will not show in the trace
        private static String[] sIgnorableExceptionStrings =
    {
        DOCUMENT_DESTROYED_EXCEPTION,
        DOCUMENT_STILL_LOADING_EXCEPTION,
        DEAD_OBJECT_EXCEPTION,
        NOT_FOUND_IN_MAP_EXCEPTION,
        DOCUMENT_NOT_AVAILABLE
    };

        #endregion

        #region Public Methods

        public static string SizeUnitToString(SizeUnit unit, int value)
        {
            // A null format argument prints as empty, so 50 with Percentage gives "50%" and 50
            // with any other unit gives "50".
            return string.Format("{0}{1}", value, unit == SizeUnit.Percentage ? "%" : null);
        }


        /// <summary>
        /// Determines if the Exception Thrown is to be Ignored and/or logged or displayed in the trace
        /// </summary>
        public static bool IsIgnorableWebException(Exception ex)
        {
            return ContainsInnerWebException(ex, sIgnorableExceptionStrings);
        }

        /// <summary>
        /// Determines if the given exception in the array provided
        /// </summary>
        public static bool ContainsInnerWebException(Exception ex, String[] exceptionStringList)
        {
            // Walks from the outer exception inward and stops at the first match. A
            // NullReferenceException or ObjectDisposedException anywhere in the chain counts
            // regardless of the list, and list entries are matched as case-sensitive substrings of
            // each Message. Example: an outer exception wrapping one whose message contains "not
            // found in map" returns true on the second pass.
            bool isInnerWebException = false;
            Exception currentException = ex;
            while (!isInnerWebException && currentException != null)
            {
                if (currentException is NullReferenceException || currentException is ObjectDisposedException)
                {
                    isInnerWebException = true;
                }
                else if (exceptionStringList.Any(ignorableExceptionString => currentException.Message.Contains(ignorableExceptionString)))
                {
                    isInnerWebException = true;
                }

                currentException = currentException.InnerException;
            }

            return isInnerWebException;
        }

        /// <summary>
        /// Determines if the given exception or any inner exception is a timeout exception.
        /// </summary>
        public static Boolean IsTimeoutException(Exception ex)
        {
            // Unlike ContainsInnerWebException, the message check here ignores case, and a
            // TimeoutException anywhere in the chain also counts.
            for (Exception currentException = ex; currentException != null; currentException = currentException.InnerException)
            {
                if (currentException is TimeoutException
                    || currentException.Message.IndexOf(TIMEOUT_WAITING_EXCEPTION, StringComparison.CurrentCultureIgnoreCase) >= 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Determines if the given exception is a exception thrown by Adapter for not finding a method for a translator 
        /// </summary>
        public static Boolean IsMethodNotFoundException(string methodName, Exception ex)
        {
            for (Exception currentException = ex; currentException != null; currentException = currentException.InnerException)
            {
                // The searched phrase is "Method " + methodName + " " + the translator suffix, so
                // for methodName Foo some message in the chain must contain "Method Foo not found
                // for translator", in any case.
                if (currentException.Message.IndexOf(("Method " + methodName + " " + METHOD_NOT_FOUND_EXCEPTION), StringComparison.CurrentCultureIgnoreCase) >= 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns a string that contains the exception message and the innermost exception message.
        /// </summary>
        public static string GetInnermostExceptionDescription(Exception ex)
        {
            Exception innermostException = ex;
            // Follows InnerException to the end of the chain, so ex itself must not be null.
            // Example: an ArgumentException with message "x" wrapped in another exception yields
            // "ArgumentException: x".
            while (innermostException.InnerException != null)
            {
                innermostException = innermostException.InnerException;
            }

            return string.Concat(innermostException.GetType().Name, ": ", innermostException.Message);
        }

        public static void TraceTargetWebException(Exception ex, IAdapter adapter, String throwingMethodName, string objectDescription)
        {
            string innermostException = GetInnermostExceptionDescription(ex);
            // Ignorable exceptions are only traced as warnings and never published; everything
            // else is traced as an error and also passed to PublishException.
            if (IsIgnorableWebException(ex))
            {
                Diagnostic.TraceWarning(TraceCategory.WEB, adapter, null, $"{throwingMethodName}: Ignorable exception fired while retrieving {objectDescription}: {innermostException}");
            }
            else
            {
                Diagnostic.TraceError(TraceCategory.WEB, adapter, null, $"{throwingMethodName}: {innermostException} exception while retrieving {objectDescription}");
                Diagnostic.PublishException(ex);
            }
        }

        public static void PublishInnerMostExceptionMessage(Exception ex, IpcUri? uri = null)
        {
            string exceptionDetails = GetInnermostExceptionDescription(ex);

            // Both branches only trace a warning and publish nothing; when a URI is given it is
            // included to identify the source.
            if (uri != null)
                Diagnostic.TraceWarning(TraceCategory.ADAPTERS, null, null, string.Format("An exception was thrown by URI={0} - {1}", uri, exceptionDetails));
            else
                Diagnostic.TraceWarning(TraceCategory.ADAPTERS, null, null, string.Format("An exception was thrown by a control - {0}", exceptionDetails));
        }


        /// <summary>
        /// Parses an enumerated type from a string value - just like Orca does for ORs
        /// </summary>
        /// <param name="enumType">The type of enumeration whose value we are parsing.</param>
        /// <param name="defaultValue">The default value</param>
        /// <param name="rawValue">The raw value to be parsed.</param>
        /// <returns>The correct value as enumerated type.</returns>
        public static object ParseEnum(Type enumType, object defaultValue, string rawValue, VirtualObject target)
        {
            object value = defaultValue;

            // Null, empty and whitespace-only input returns defaultValue without tracing. Parsing
            // ignores case, and an unknown name is traced against target's adapter and published
            // before defaultValue is returned, so callers always get a value back.
            if (!string.IsNullOrEmpty(rawValue) && (rawValue.Trim() != string.Empty))
            {
                try
                {
                    value = System.Enum.Parse(enumType, rawValue, true);
                }
                catch (Exception e)
                {
                    Diagnostic.TraceError(TraceCategory.WEB, target.Adapter, target, String.Format("HtmlUtilities.ParseEnum: Could not parse \"{0}\" into a(n) {1}", rawValue, enumType.ToString()));
                    Diagnostic.PublishException(e);
                }
            }
            return value;
        }

        /// <summary>
        /// Only VirtualObject targets are read. A null value, or one whose ToString is empty,
        /// counts as empty, and every other target type is always reported as empty.
        /// </summary>
        public static bool IsPropertyNullOrEmpty(string propertyName, ITarget target)
        {
            // make sure we know what type of target we are working with
            if (target is VirtualObject)
            {
                object value = ((VirtualObject)target).GetPropertyValue(propertyName);

                return (value == null || string.IsNullOrEmpty(value.ToString()));
            }
            return true;
        }

        public static string FixColorName(Color value)
        {
            // Strip to see if there are any escape chars on the DOM
            string viewValue = value.Name.TrimStart(new char[] { '#' });

            // Color.Name is the known name for a named colour and otherwise an eight-digit ARGB
            // hex string. The eight-character branch drops the first two (alpha) digits, so a Name
            // of "ff336699" becomes "336699"; every other value is returned unchanged.
            if (value.IsNamedColor)
            {
                // No fix needed
                return value.Name;
            }
            else if ((viewValue.Length == 8) && (!viewValue.StartsWith("rgb(")))
            {
                // Strip off any escape characters at index 1
                return viewValue.Substring(2);
            }
            else
            {
                // No Escape char, no fix needed
                return value.Name;
            }
        }

        /// <summary>
        /// Converts the object interrogation JSON into an interrogation results list and sorts it by name.
        /// </summary>
        /// <param name="jsonResults">The stinrg containing the interrogation resuls.</param>
        /// <returns>A list of interrogation results.</returns>
        public static List<InspectionResult> ParseInspectionResults(string jsonResults)
        {
            // A parse failure, including JSON that yields no array so AddRange receives null, is
            // published and leaves the list empty, so callers never get null.
            List<InspectionResult> resultList = new List<InspectionResult>();
            try
            {
                resultList.AddRange(JsonConvert.DeserializeObject<InspectionResult[]>(jsonResults));

                //Remove all entries on the results list that were inserted by Raltarix
                resultList.RemoveAll(i => i.Name.StartsWith("raltarix_"));
            }
            catch (Exception e)
            {
                Diagnostic.PublishException(e);
            }

            // sort the results array
            resultList.Sort((x, y) => string.Compare(x.Name, y.Name, StringComparison.InvariantCulture));

            return resultList;
        }
        
        public static IBrowserRegistry GetBrowserRegistry(IAdapter adapter)
        {
            // Locking on the adapter makes the check-then-add atomic, so concurrent callers for
            // one adapter share a single BrowserRegistry kept in its service container, and later
            // calls return that same instance.
            lock (adapter)
            {
                IBrowserRegistry result = adapter.ServiceContainer.GetService(typeof(IBrowserRegistry)) as IBrowserRegistry;
                if (result == null)
                {
                  result = new BrowserRegistry(adapter);
                    adapter.ServiceContainer.AddService(typeof(IBrowserRegistry), result);
                }
                return result;
            }
        }

        /// <summary>
        /// Records adapters that have already had InvokeXrayApplicationServiceAvailable raised. The
        /// weak table does not keep adapters alive, and its entries go away with them.
        /// </summary>
        private static readonly ConditionalWeakTable<IAdapter, object> sXrayAppServiceAvailableFiredAdapters = new ConditionalWeakTable<IAdapter, object>();
        public static IUniversalHtmlMatchingService GetUniversalHtmlMatchingService(IAdapter adapter)
        {
            lock (sGetUniversalHtmlMatchingServiceLock)
            {
                if (adapter == null)
                {
                    throw new ArgumentNullException(nameof(adapter));
                }

                IUniversalHtmlMatchingService result = adapter.ServiceContainer.GetService(typeof(IUniversalHtmlMatchingService)) as IUniversalHtmlMatchingService;

                // Runs only when the adapter has no matching service yet, so the X-ray wiring
                // below happens at most once per service container, under the shared lock.
                if (result == null)
                {
                    Diagnostic.TraceInfo(TraceCategory.WEB, adapter, null, $"{ClassName}.{nameof(GetUniversalHtmlMatchingService)}: Creating {nameof(UniversalHtmlMatchingService)}");
                    result = new UniversalHtmlMatchingService(adapter);
                    adapter.ServiceContainer.AddService(typeof(IUniversalHtmlMatchingService), result);

                    // Reuses an existing X-ray applications service or creates and registers one,
                    // so the provider below always has a host.
                    Services.IXrayApplicationsService xRayAppService = adapter.ServiceContainer.GetService(typeof(IXrayApplicationsService)) as Services.IXrayApplicationsService;
                    if (xRayAppService == null)
                    {
                        xRayAppService = new XrayApplicationsService();
                        adapter.ServiceContainer.AddService(typeof(IXrayApplicationsService), xRayAppService);
                        Diagnostic.TraceInfo(TraceCategory.XRAY, adapter, null, ClassName + ".GetUniversalHtmlMatchingService: Added XrayApplicationsService service to Adapter's Service Container");
                    }

                    // The provider is looked up by type, so one already registered is not added
                    // twice; a newly added one wraps the matching service just created.
                    if (!xRayAppService.ContainsApplicationProvider(typeof(WebXrayApplicationProvider)))
                    {
                        xRayAppService.AddApplicationProvider(new WebXrayApplicationProvider(result)); // Register our provider
                        Diagnostic.TraceInfo(TraceCategory.XRAY, adapter, null, ClassName + ".GetUniversalHtmlMatchingService: Added WebXrayApplicationProvider to X-ray Application Service");
                    }

                    object firedMarker;
                    // Raised only after the provider is registered, and only once per adapter even
                    // if this block runs again for it. The adapter must implement IXrayHost, or
                    // the cast throws InvalidCastException.
                    if (!sXrayAppServiceAvailableFiredAdapters.TryGetValue(adapter, out firedMarker))
                    {
                        ((IXrayHost)adapter).InvokeXrayApplicationServiceAvailable();
                        sXrayAppServiceAvailableFiredAdapters.Add(adapter, new object());
                    }
                }

                return result;
            }
        }

        public static IBrowserWindow GetBrowserWindow(IAdapter adapter, VirtualHtmlDocumentTarget document)
        {
            if (adapter == null)
            {
                throw new ArgumentNullException(nameof(adapter));
            }
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }

            // Delegates to the registry's default browser. With none registered, the failure is
            // traced and null is returned, so callers must handle null.
            VirtualBrowserTarget defaultBrowser = GetBrowserRegistry(adapter).DefaultBrowser;
            if (defaultBrowser != null)
            {
                return defaultBrowser.GetBrowserWindow(document);
            }

            Diagnostic.TraceError(TraceCategory.WEB, adapter, document, $"{nameof(HtmlUtilities)}.{nameof(GetBrowserWindow)}: Unable to locate a VirtualBrowserTarget to use for calling GetBrowserWindow");

            return null;
        }

        /// <summary>
        /// Validates the url as absolute, or attempts to prepend 'https://' to it.
        /// </summary>
        /// <param name="url">URL to validate, and - if necessary - prepend.</param>
        /// <param name="methodName">Calling method name, for tracing.</param>
        /// <returns>The absolute URL (in string form) if valid (+-prepending), null if invalid.</returns>
        public static string FormatValidUrl(string url, string methodName)
        {
            string formattedUrl;
            Uri standardUrl;
            bool isValidUrl = Uri.TryCreate(url, UriKind.Absolute, out standardUrl);

            if (isValidUrl)
            {
                formattedUrl = standardUrl.AbsoluteUri;
                Diagnostic.TraceVerbose(TraceCategory.WEB, $"{methodName} : Input: {url}, is a valid URL. Returning: {formattedUrl}");
                return formattedUrl;
            }

            // A scheme separator means the caller already supplied a protocol, so prepending
            // another would only give a malformed URL.
            if (url.Contains("://"))
            {
                Diagnostic.TraceWarning(TraceCategory.WEB, methodName + " : Input: " + url + ", is an invalid URL'");
                return null;
            }

            Diagnostic.TraceWarning(TraceCategory.WEB, methodName + " : Input: " + url + ", does not have a protocol, attempting to prepend, 'https://'");

            string revisedUrl = "https://" + url;
            isValidUrl = Uri.TryCreate(revisedUrl, UriKind.Absolute, out standardUrl);

            if (isValidUrl)
            {

                formattedUrl = standardUrl.AbsoluteUri;
                Diagnostic.TraceVerbose(TraceCategory.WEB, $"{methodName} : Input: {formattedUrl}, is a valid URL after adding protocol to Original input: {url}");
                return formattedUrl;
            }

            Diagnostic.TraceError(TraceCategory.WEB, methodName + " : Input: " + url + ", is an invalid URL");
            return null;
        }

        public static string GetRelativeUrl(string currentUrl, string urlFragment, string callingMethodName, string controlName)
        {
            string url = null;

            // Returns null when there is no current URL or when the fragment cannot be resolved;
            // both cases are traced as errors.
            if (string.IsNullOrEmpty(currentUrl))
            {
                Diagnostic.TraceError(TraceCategory.WEB, callingMethodName + " : There is no URL currently associated with this " + controlName + ", cannot navigate relative.");
            }
            else
            {
                // currentUrl must be an absolute URI, since this constructor throws
                // UriFormatException otherwise.
                Uri uri = new Uri(currentUrl);
                Uri newPath;

                // Resolves the fragment against the current URL by standard relative-reference
                // rules: "../x" climbs one directory, a leading "/" replaces the path, and an
                // absolute URL replaces the base entirely.
                bool isValidUrl = Uri.TryCreate(uri, urlFragment, out newPath);

                if (isValidUrl)
                {
                    url = newPath.AbsoluteUri;
                }
                else
                {
                    Diagnostic.TraceError(TraceCategory.WEB, callingMethodName + " : The given URL Fragment is not formatted correctly.");
                }
            }

            return url;
        }

        #endregion


        /// <summary>
        /// This method is used by the HTML controls overridden definition of the <code>MatchChildControls()</code> method. 
        /// </summary>
        /// <param name="control">The control who's children controls we match</param>
        /// <param name="matchingService">The <code>IMatchingService</code> instance</param>
        public static void MatchChildControls(IControl control, IMatchingService matchingService, IAdapter adapter = null, Type[] controlTypesToIgnore = null)
        {
            if (control == null)
            {
                throw new ArgumentNullException(nameof(control));
            }
            if (matchingService == null)
            {
                throw new ArgumentNullException(nameof(matchingService));
            }

            // Iterates a snapshot of the children, so changes made to control.Controls while
            // matching do not disturb the loop.
            List<IControl> controlsCopy = new List<IControl>(control.Controls.ToArray());
            // match with our own HTML matching service
            foreach (IControl controlToMatch in controlsCopy)
            {
                try
                {
                    // A control whose exact runtime type is listed is skipped along with its whole
                    // subtree; subclasses of a listed type are not skipped.
                    if (controlTypesToIgnore != null && controlTypesToIgnore.Contains(controlToMatch.GetType()))
                        continue; // skip this iteration, continue the loop


                    bool needToMatchChildControls = false;

                    ICloneableControl cloneableControl = controlToMatch as ICloneableControl;

                    List<IControl> controlsToMatch = new List<IControl>();
                    // A created control is itself recursed into. A cloneable one that uses keys is
                    // also re-matched, and when it has children its clones join the recursion list
                    // so that each clone's subtree is matched too.
                    if (controlToMatch.IsCreated)
                    {
                        // we need to match the base, nonclone, version of the IControl if it's created 
                        controlsToMatch.Add(controlToMatch);
                        if ((cloneableControl != null) && (cloneableControl.UseKeys))
                        {
                            // if it is a cloneable control we need to match all the clones as well
                            needToMatchChildControls = true;

                            if (controlToMatch.Controls.Count > 0)
                            {
                                controlsToMatch.AddRange(cloneableControl.Clones.ToArray());
                            }
                        }
                    }
                    else
                    {
                        // the control isn't created, need to go get it's child controls
                        needToMatchChildControls = true;
                    }

                    // match the controls with our own html matching service
                    if (needToMatchChildControls)
                    {
                        // Re-matching applies only to MatchControl instances, and only when the
                        // parent's target is an ITargetProvider; otherwise the flag has no effect.
                        MatchControl unmatchedChildControls = controlToMatch as MatchControl;
                        if (unmatchedChildControls != null)
                        {
                            ITargetProvider targetProvider = control.Target as ITargetProvider;
                            if (targetProvider != null)
                            {
                                matchingService.MatchControls(new[] { unmatchedChildControls }, targetProvider, false);
                            }
                        }
                    }

                    // call MatchChildControls on the created controls
                    if (controlToMatch.Controls.Count > 0)
                    {
                        // Recursion covers only the entries in controlsToMatch. That list stays
                        // empty for an uncreated control, so such a control is matched above but
                        // its own children are not walked on this pass.
                        foreach (IControl controlToMatchChildren in controlsToMatch)
                        {
                            ControlMatchLogging(adapter, cloneableControl != null, controlToMatchChildren, control.Name);

                            MatchChildControls(controlToMatchChildren, matchingService, adapter, controlTypesToIgnore);
                        }
                    }
                }
                catch (Exception e)
                {
                    // An ignorable exception skips only the current child, after a warning and
                    // publication. Any other exception is rethrown and ends the loop, leaving
                    // later siblings unmatched.
                    if (IsIgnorableWebException(e))
                    {
                        Diagnostic.TraceWarning(TraceCategory.WEB, adapter, null, $"{ClassName}.{nameof(MatchChildControls)}: {e.GetType().Name} occurred for control '{control}'; skipping control");
                        Diagnostic.PublishException(e);
                        continue;
                    }
                    // Rethrow
                    throw;
                }
            }
        }
        public static bool IsLegacyWebControl(Type controlType)
        {
            if (controlType == null)
              throw new ArgumentNullException(nameof(controlType));

            // A type is legacy when it is assignable to none of WebControl, WebPage,
            // ITargetFactory or DialogParent; a type deriving from any of them is not legacy.
            return ! typeof( Controls.WebControl ).IsAssignableFrom( controlType ) &&
                   ! typeof( Controls.WebPage ).IsAssignableFrom( controlType ) &&  
                   ! typeof( ITargetFactory ).IsAssignableFrom( controlType ) &&
                   ! typeof( DialogParent ).IsAssignableFrom( controlType );
        }

        public static bool IsUwaDesignComponent(Type controlType)
        {
            if (controlType == null)
                throw new ArgumentNullException(nameof(controlType));

            // True when the type implements IUwaInfoProvider, including through a base class.
            return typeof(IUwaInfoProvider).IsAssignableFrom(controlType);
        }

        public static bool ContainsLegacyControls(ControlList controls)
        {
            if (controls == null)
                throw new ArgumentNullException(nameof(controls));

            // Stops at the first legacy control; an empty list returns false.
            foreach (IControl control in controls)
            {
                if (IsLegacyWebControl(control.GetType()))
                    return true;
            }
            return false;
        }

        private static void ControlMatchLogging(IAdapter adapter, bool isCloneableControl, IControl controlToMatch, string parentControlName)
        {
            bool isClone = false;
            string keyString = string.Empty;

            if (isCloneableControl)
            {
                ICloneableControl clonedControl = controlToMatch as ICloneableControl;
                // Determine whether existing control is a clone
                if ((clonedControl.Prototype != null) && (clonedControl != clonedControl.Prototype))
                {
                    isClone = true;
                }
                keyString = clonedControl.Key;
            }

            string controlType = string.Empty;
            // Non-cloneable controls are logged by the parent name alone.
            if (!isCloneableControl)
                controlType = parentControlName;
            else
                controlType = $"{((isClone) ? "clone" : "prototype")} of {parentControlName} [key={keyString}]";

            Diagnostic.TraceVerbose(TraceCategory.WEB, adapter, null, $"{ClassName}.{nameof(ControlMatchLogging)}: Attempting to match unmatched child controls of {controlType} (which is currently matched)");
        }
    }
}
