/*
 * Adds an application to the project as an adapter, starting from a name the user gave or typed.
 * AddApplication looks for matches in this order: Chrome bookmarks, Edge bookmarks, the name read
 * as a URL, then the application finder service. An Exact match, or a text application, goes
 * straight to ProcessSelected. Weaker matches are gathered as candidates that the user confirms or
 * picks from; if none is accepted, TryManualAdd asks for the type and then a file or URL.
 * ProcessSelected gets a unique project name, then TryCreateAdapter builds the Windows, web or
 * text adapter and stores its identity in CreatedAdapterId.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ShellLink;
using ShellLink.Structures;
using RaltaRix;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Windows;
using RaltaRix.Design;
using Torrovio.Shared;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using Torrovio.Autopilot.Design.Models;
using Torrovio.Autopilot.Design.Services;
using Torrovio.Core.ComponentServices;
using Torrovio.Design.Services;
using Torrovio.Studio.Shared;
using Torrovio.Design;
using RaltaRix.Utils.Extensions;

namespace Torrovio.Autopilot.Design.Capabilities.AddApplication
{
    /// <summary>
    /// Registered as the IAddApplicationCapability service for the autopilot in the design
    /// container.
    /// </summary>
    [ServiceAttribute(typeof(IAddApplicationCapability), ServiceType.AUTOPILOT, SupportedContainers.RALTARIXDESIGN)]
    public class AddApplicationCapability : BaseCapability, IAddApplicationCapability
    {
        /// <summary>
        /// Services injected by the constructor; the class only reads these fields and never
        /// reassigns them.
        /// </summary>
        private readonly IApplicationFinderService mApplicationFinderService;
        private readonly IComponentInfoService mComponentInfoService;
        private readonly IComponentDictionaryService mComponentDictionary;
        private readonly IUrlHelper mUrlHelper;
        private readonly IHllApiFinderService mHllApiFinderService;
        private readonly IApplicationFileFinderService mApplicationFileFinderService;
        private readonly IJavaAppInfoService mJavaAppInfoService;
        private readonly IMessageService mMessageService;

        public AddApplicationCapability(IDIProvider diProvider,
            IApplicationFinderService applicationFinderService,
            IComponentInfoService componentInfoService,
            IComponentDictionaryService componentDictionary,
            IUrlHelper urlHelper,
            IHllApiFinderService hllApiFinderService,
            IApplicationFileFinderService applicationFileFinderService,
            IJavaAppInfoService javaAppInfoService,
            IMessageService messageService) : base(diProvider)
        {
            this.mApplicationFinderService = applicationFinderService;
            this.mComponentInfoService = componentInfoService;
            this.mComponentDictionary = componentDictionary;
            this.mUrlHelper = urlHelper;
            this.mHllApiFinderService = hllApiFinderService;
            this.mApplicationFileFinderService = applicationFileFinderService;
            this.mJavaAppInfoService = javaAppInfoService;
            this.mMessageService = messageService;
        }

        /// <summary>
        /// Optional preset name; when blank, Execute asks the user for one.
        /// </summary>
        [CapabilityInput]
        public string ApplicationName { get; set; }

        /// <summary>
        /// Set by TryCreateAdapter from the adapter helper; an empty identity there means creation
        /// failed and the user is told so.
        /// </summary>
        public ComponentIdentity CreatedAdapterId { get; private set; }

        /// <summary>
        /// Runs the whole add flow; the success or failure result of AddApplication is dropped
        /// here, because outcomes reach the user through AutopilotController responses.
        /// </summary>
        public override void Execute()
        {
            Logger.LogDebug(StudioLoggerConsts.AI, "Executing Add Application Capability...");
                        
            var appName = this.ApplicationName;
            // Whitespace-only input counts as missing, so "   " also triggers the prompt.
            if (string.IsNullOrWhiteSpace(appName))
            {
                var prompt = "What application would you like to add?";
                appName = this.AutopilotController.GetUserInput(prompt);
                // Cancellation is checked before the value, so a canceled prompt ends silently
                // without the "Nothing to add." response.
                if (this.IsCanceled)
                {
                    return;
                }
                if (string.IsNullOrWhiteSpace(appName))
                {
                    this.Logger.LogInformation(StudioLoggerConsts.AI, "User entered empty value, cancelling add application.");
                    this.AutopilotController.AddResponse("Nothing to add.");
                    return;
                }
            }

            this.AddApplication(appName);
        }

        /// <summary>
        /// Returns true only when an adapter was created. A match at Exact confidence, or any text
        /// application, ends the search early, so later sources are not consulted. Otherwise all
        /// sources add to candidates, and the count of candidates decides between manual entry, a
        /// yes/no confirmation, or a choice list.
        /// </summary>
        private bool AddApplication(string appName)
        {
            this.Logger.LogDebug(StudioLoggerConsts.AI, $"Attempting to add application: '{appName}'");

            // Only matches above Low confidence that did not short-circuit end up here; this list
            // drives the resolution step at the end.
            var candidates = new List<AppDetails>();
            // The url, bookmarkName and confidence out variables are reused by the Edge lookup
            // below, which overwrites them.
            if (IsChromeBookmark(appName, out var url, out var bookmarkName, out var confidence))
            {
                var chromeModel = new CreateWebAdapterModel()
                {
                    StartPage = url,
                    CreateName = bookmarkName.Replace(" ", ""),
                    InitMode = AdapterInitMode.OpenAndInterrogate,
                    TemplateItemId = "3100",
                };
                AppDetails chromeDetails = new AppDetails("Chrome", chromeModel.CreateName, confidence, chromeModel);
                // An exact bookmark match is added at once, without checking Edge, the URL form or
                // installed applications.
                if (confidence == FuzzyMatchConfidence.Exact)
                {
                    return ProcessSelected(chromeDetails);
                }
                else if (confidence > FuzzyMatchConfidence.Low)
                {
                    // Bookmarks at Low confidence or below are dropped rather than offered.
                    candidates.Add(chromeDetails);
                }
            }

            // Same handling as the Chrome branch, with its own template item id.
            if (IsEdgeBookmark(appName, out url, out bookmarkName, out confidence))
            {
                var edgeModel = new CreateWebAdapterModel()
                {
                    StartPage = url,
                    CreateName = bookmarkName.Replace(" ", ""),
                    InitMode = AdapterInitMode.OpenAndInterrogate,
                    TemplateItemId = "3200",
                };
                AppDetails edgeDetails = new AppDetails("Edge", edgeModel.CreateName, confidence, edgeModel);
                if (confidence == FuzzyMatchConfidence.Exact)
                {
                    return ProcessSelected(edgeDetails);
                }
                else if (confidence > FuzzyMatchConfidence.Low)
                {
                    candidates.Add(edgeDetails);
                }
            }

            // Check for web app
            if (IsWebApp(appName, out var domain))
            {
                // A name that parses as a URL is always ranked High, so it is shown in the choice
                // list and may be confirmed depending on verbosity.
                confidence = FuzzyMatchConfidence.High;
                var createWebModel = new CreateWebAdapterModel()
                {
                    StartPage = appName,
                    CreateName = domain,
                    InitMode = AdapterInitMode.OpenAndInterrogate,
                };
                AppDetails webDetails = new AppDetails("Web", createWebModel.CreateName, confidence, createWebModel);
                candidates.Add(webDetails);
            }

            // The finder result is a mutable ApplicationCandidate; IsTextApp and
            // TryGetTextSessionFile write the DLL, function and session file into it.
            var results = this.mApplicationFinderService.FindApplication(appName);
            if (results.Confidence > FuzzyMatchConfidence.Low)
            {
                // Text
                if (IsTextApp(results))
                {
                    // Without a session file the method returns false here; collected web or
                    // bookmark candidates and manual add are not offered.
                    if (!TryGetTextSessionFile(results))
                    {
                        return false;
                    }

                    // The session file path becomes the emulator's startup argument, and the
                    // HLLAPI DLL and function come from IsTextApp.
                    var textModel = new CreateTextAdapterModel { DllPath = results.HllDllPath, HllApiFunctionName = results.HllApiFunctionName, WindowStartupConfig = new WindowStartupConfigModel { Enabled = true, ExePath = results.ExecutablePath,  Arguments = results.SessionFilePath },
                        InitMode = AdapterInitMode.OpenAndInterrogate,
                        CreateName = Path.GetFileNameWithoutExtension(results.ExecutablePath)
                    };
                    // Text apps are marked Exact, so they go straight to naming without an add
                    // confirmation.
                    AppDetails appDetails = new AppDetails("Text", textModel.CreateName, FuzzyMatchConfidence.Exact, textModel);
                    return ProcessSelected(appDetails);
                }
                else if (IsJavaApp(results, out string javaPath))
                {
                    var windowsModel = new CreateWindowsAdapterModel
                    {
                        Path = results.ExecutablePath,
                        TargetPath = javaPath,
                        WorkingDirectory = results.WorkingDirectory,
                        StartMode = "StartAndWait",
                        HookChildProcesses = true,
                        InitMode = AdapterInitMode.OpenAndInterrogate,
                        CreateName = Path.GetFileNameWithoutExtension(results.ExecutablePath)
                    };
                    // A Java app is launched through the resolved java executable as TargetPath
                    // while Path keeps the batch file; child processes are hooked and the start
                    // mode waits.
                    AppDetails windowsDetails = new AppDetails("Java", windowsModel.CreateName, results.Confidence, windowsModel);

                    // Exact confidence should create the Windows adapter
                    if (results.Confidence == FuzzyMatchConfidence.Exact)
                    {
                        return ProcessSelected(windowsDetails);
                    }
                    else
                    {
                        candidates.Add(windowsDetails);
                    }
                }
                else
                {
                    // Fallback when the executable is neither a text emulator nor a Java batch
                    // file: a plain Windows adapter on the executable path.
                    this.Logger.LogInformation(StudioLoggerConsts.AI, "Found potential Windows app exe");
                    // Windows  
                    var windowsModel = new CreateWindowsAdapterModel
                    {
                        Path = results.ExecutablePath,
                        InitMode = AdapterInitMode.OpenAndInterrogate,
                        CreateName = Path.GetFileNameWithoutExtension(results.ExecutablePath)
                    };
                    AppDetails windowsDetails = new AppDetails("Windows", windowsModel.CreateName, results.Confidence, windowsModel);

                    // Exact confidence should create the Windows adapter
                    if (results.Confidence == FuzzyMatchConfidence.Exact)
                    {
                        return ProcessSelected(windowsDetails);
                    }
                    else
                    {
                        candidates.Add(windowsDetails);
                    }
                }
            }

            // Handle results
            if (candidates.Count == 0)
            {
                // nothing found.  Offer to find it manually
                return TryManualAdd(appName);
            }
            else if (candidates.Count == 1)
            {
                // Exactly one candidate: confirm only if ShouldShowAddConfirmation requires it for
                // that confidence, otherwise add directly.
                var appDetails = candidates[0];
                if (ShouldShowAddConfirmation(appDetails.Confidence))
                {
                    if (!ConfirmAdd(appDetails.AppType, appDetails.CreateName))
                    {
                        // Declining the confirmation falls back to manual add, but a cancel during
                        // the prompt stops everything.
                        return this.IsCanceled ? false : TryManualAdd(appName);

                    }
                }
                return ProcessSelected(appDetails);
            }
            else
            {
                // Builds the choice list in two passes so all High candidates come before all
                // Medium ones, keeping discovery order within each; candidates with any other
                // confidence are left out of the list.
                var sortedCandidates = new List<AppDetails>();
                foreach (var candidate in candidates)
                {
                    if (candidate.Confidence == FuzzyMatchConfidence.High)
                    {
                        sortedCandidates.Add(candidate);
                    }
                }
                foreach (var candidate in candidates)
                {
                    if (candidate.Confidence == FuzzyMatchConfidence.Medium)
                    {
                        sortedCandidates.Add(candidate);
                    }
                }

                // Sentinel entry with a null AppType, shown as "None of these"; choosing it leads
                // to manual add.
                sortedCandidates.Add(new AppDetails(null, null, FuzzyMatchConfidence.None, null));

                // The formatter shows entries as "Type: Name", for example "Web: example.com".
                var appDetails = this.AutopilotController.GetUserChoice("Do you want to add one of these?", sortedCandidates,
                    (details) => details.AppType == null ? "None of these" : details.AppType + ": " + details.CreateName);
                if (this.IsCanceled)
                {
                    return false;
                }
                // A null choice is treated the same as the sentinel.
                if (appDetails?.AppType == null)
                {
                    return TryManualAdd(appName);
                }
                return ProcessSelected(appDetails);
            }
        }

        /// <summary>
        /// Shows a progress indicator, creates or fetches the adapter that matches the model's
        /// runtime type, and waits for it to become visible. It then reports success with the name
        /// held by the component info service, or a generic failure when no identity came back. The
        /// adapterType is used only in messages.
        /// </summary>
        private bool TryCreateAdapter(CreateAdapterModel createModel, string adapterType)
        {
            this.AutopilotController.ShowIndicator($"Adding '{createModel.CreateName}'");
            try
            {
                
                // A model of none of these three types leaves CreatedAdapterId as it was.
                if (createModel is CreateWindowsAdapterModel windowsModel)
                {
                    this.CreatedAdapterId = this.AutopilotHelper.CreateOrGetWindowsAdapter(windowsModel, out var _);
                }
                else if (createModel is CreateWebAdapterModel webModel)
                {
                    this.CreatedAdapterId = this.AutopilotHelper.CreateOrGetUniversalWebAdapter(webModel, out var _);
                }
                else if (createModel is CreateTextAdapterModel textModel)
                {
                    this.CreatedAdapterId = this.AutopilotHelper.CreateOrGetTextAdapter(textModel, out var _);
                }
                // The visibility wait applies only when the component is found in the dictionary
                // and implements IAutopilotAdapter.
                if (this.mComponentDictionary.TryGet(this.CreatedAdapterId, out var component)
                    && component is IAutopilotAdapter adapter)
                {
                    adapter.AutopilotInfoProvider!.WaitForVisibility();
                }
            }
            finally
            {
                // Runs even if adapter creation throws, so the indicator never stays on screen;
                // the exception itself still propagates.
                this.AutopilotController.ClearIndicator();
            }
            // Treats a null or empty identity as failure, which covers a helper that returned
            // nothing.
            if (ComponentIdentity.IsNullOrEmpty(this.CreatedAdapterId))
            {
                this.AutopilotController.AddResponse("I can't help with this right now. Check the log for more details.");
                this.Logger.LogInformation(StudioLoggerConsts.AI, $"Failed to create adapter for '{createModel.CreateName}', canceling add application.");
                return false;
            }

            // The reported name comes from the component info service for the created identity.
            var adapterName = this.mComponentInfoService.GetName(this.CreatedAdapterId);

            this.AutopilotController.AddResponse($"Added {adapterType} application '{adapterName}'.");
            this.Logger.LogInformation(StudioLoggerConsts.AI, $"Added {adapterType} application '{adapterName}'.");
            return true;
        }

        /// <summary>
        /// True only when the finder returns a non-blank bookmark URL that the URL helper also
        /// accepts; the out values are set even when the result is false.
        /// </summary>
        private bool IsChromeBookmark(       
            string appName,
            out string url,
            out string bookmarkName,
            out FuzzyMatchConfidence confidence)
        {
            // The finder sets bookmarkName and confidence as out values together with the URL.
            url = mApplicationFinderService.FindChromeBookmark(appName, out bookmarkName, out confidence);
            if (string.IsNullOrWhiteSpace(url))
            {
                return false;
            }
            // The domain and second output of IsUrl are discarded; only its yes/no result matters
            // here.
            if (!this.mUrlHelper.IsUrl(url, out var _, out var _))
            {
                return false;
            }
            this.Logger.LogInformation(StudioLoggerConsts.AI, "Detected Chrome bookmarked url");
            return true;
        }

        private bool IsEdgeBookmark(
            string appName,
            out string url,
            out string bookmarkName,
            out FuzzyMatchConfidence confidence)
        {
            url = mApplicationFinderService.FindEdgeBookmark(appName, out bookmarkName, out confidence);
            if (string.IsNullOrWhiteSpace(url))
            {
                return false;
            }
            if (!this.mUrlHelper.IsUrl(url, out var _, out var _))
            {
                return false;
            }
            this.Logger.LogInformation(StudioLoggerConsts.AI, "Detected Edge bookmarked url");
            return true;
        }

        /// <summary>
        /// The domain out value is null unless the method returns true with it set by IsUrl.
        /// </summary>
        private bool IsWebApp(string appName, out string domain)
        {
            domain = null;
            // A name with any space, such as "my app", is never treated as a URL, so plain phrases
            // skip the web branch.
            if (appName.Contains(' '))
            {
                return false;
            }
            if (!this.mUrlHelper.IsUrl(appName, out domain, out var _))
            {
                return false;
            }
            this.Logger.LogInformation(StudioLoggerConsts.AI, "Detected url for web application");
            return true;
        }

        /// <summary>
        /// Detects a terminal emulator by looking for an HLLAPI DLL next to the executable. On
        /// success it writes HllDllPath and HllApiFunctionName into the candidate, which later
        /// builds the text adapter model. A blank executable path, argument or missing-directory
        /// errors, or no DLL found all give false.
        /// </summary>
        private bool IsTextApp(ApplicationCandidate candidate)
        {
            if (string.IsNullOrWhiteSpace(candidate.ExecutablePath))
            {
                return false;
            }
            try
            {
                // The executable's own folder is searched first.
                var candidatePath = Path.GetDirectoryName(candidate.ExecutablePath);
                var dll = this.mHllApiFinderService.GetHllApiDll(candidatePath, out var functionName);
                if (dll != null)
                {
                    candidate.HllDllPath = dll;
                    candidate.HllApiFunctionName = functionName;
                    return true;
                }

                // Second chance only when the working directory is set, differs from the exe
                // folder, and is a string prefix of it; for example an exe in C:\Emu\bin with
                // working directory C:\Emu searches C:\Emu next.
                if (!string.IsNullOrWhiteSpace(candidate.WorkingDirectory) &&
                    !string.Equals(candidate.WorkingDirectory, candidatePath, StringComparison.OrdinalIgnoreCase) &&
                    candidatePath.StartsWith(candidate.WorkingDirectory, StringComparison.OrdinalIgnoreCase))
                {
                    dll = this.mHllApiFinderService.GetHllApiDll(candidate.WorkingDirectory, out functionName);
                    if (dll != null)
                    {
                        candidate.HllDllPath = dll;
                        candidate.HllApiFunctionName = functionName;
                        return true;
                    }
                }
            }
            catch (InvalidOperationException e)
            {
                // An InvalidOperationException from the DLL finder is shown to the user as an
                // error, unlike the other exceptions, which return false silently.
                this.mMessageService.ShowError(StudioLoggerConsts.AI, e, 
                    "The PNF emulator detection component is not available. Robot Studio cannot add a Text adapter for this application.");
                return false;

            }
            catch (ArgumentException)
            {
                return false;
            }
            catch (DirectoryNotFoundException)
            {
                return false;
            }
            return false;
        }

        /// <summary>
        /// Fills SessionFilePath in three ways: from the candidate's launch arguments, then from a
        /// path the user types, matched against files near the executable and working directory. It
        /// returns false on cancel, empty input, no match or a rejected match, and tells the user
        /// only in the no-match case.
        /// </summary>
        private bool TryGetTextSessionFile(ApplicationCandidate applicationCandidate)
        {
            // Handles applications started with the session file as an argument, for example from
            // a shortcut, so the user is not asked.
            var sessionFilePath = this.mApplicationFileFinderService.GetFileFromArguments(applicationCandidate.Arguments);
            if (!string.IsNullOrWhiteSpace(sessionFilePath))
            {
                applicationCandidate.SessionFilePath = sessionFilePath;
                return true;
            }

            // The user's text need not be an exact path; GetBestFileCandidates turns it into
            // candidate files and a best confidence.
            var providedSessionFilePath = this.AutopilotController.GetUserInput(
                "I found a text application, but I need the session file to continue. What is the full path of the session file for this text application?");
            if (this.IsCanceled || string.IsNullOrWhiteSpace(providedSessionFilePath))
            {
                return false;
            }

            var sessionFileCandidates = this.mApplicationFileFinderService.GetBestFileCandidates(
                providedSessionFilePath,
                applicationCandidate.ExecutablePath,
                applicationCandidate.WorkingDirectory,
                out var bestConfidence);

            // On success the chosen path has already been written into applicationCandidate.
            if (this.TryResolveTextSessionFile(applicationCandidate, sessionFileCandidates, bestConfidence))
            {
                return true;
            }

            // The cause of failure is decided after the fact: no candidates, a cancel during
            // selection, or a plain decline.
            if (sessionFileCandidates.Count == 0)
            {
                this.AutopilotController.AddResponse("I'm sorry, I couldn't find a valid session file. Cannot add the application.");
                this.Logger.LogInformation(StudioLoggerConsts.AI, "No session file candidates found from user input, canceling add application.");
            }
            else if (this.IsCanceled)
            {
                this.Logger.LogInformation(StudioLoggerConsts.AI, "User canceled session file selection, canceling add application.");
            }
            else
            {
                this.Logger.LogInformation(StudioLoggerConsts.AI, "User declined session file, canceling add application.");
            }
            return false;
        }

        /// <summary>
        /// Picks one session file from the candidates and stores it on the candidate. Zero
        /// candidates gives false. A single candidate is used directly unless the best confidence
        /// requires confirmation. Several candidates are offered as an indexed choice. Null
        /// arguments throw ArgumentNullException.
        /// </summary>
        private bool TryResolveTextSessionFile(
            ApplicationCandidate applicationCandidate,
            IReadOnlyList<string> sessionFileCandidates,
            FuzzyMatchConfidence bestConfidence)
        {
            ArgumentNullException.ThrowIfNull(applicationCandidate);
            ArgumentNullException.ThrowIfNull(sessionFileCandidates);

            if (sessionFileCandidates.Count == 0)
            {
                return false;
            }

            if (sessionFileCandidates.Count == 1)
            {
                // For a single file, bestConfidence decides whether to ask; Medium or High may
                // skip the question depending on verbosity, while other levels always ask.
                if (this.ShouldShowAddConfirmation(bestConfidence))
                {
                    var suggestedCandidate = sessionFileCandidates[0];
                    var confirmationMessage = $"I found session file '{suggestedCandidate}'. Use this for the text application?";
                    if (!this.AutopilotController.GetConfirmation(confirmationMessage))
                    {
                        return false;
                    }
                }

                applicationCandidate.SessionFilePath = sessionFileCandidates[0];
                return true;
            }

            // Returns an index into the array; cancellation or an index outside 0..Count-1 (such
            // as -1) is treated as no choice.
            var userChoice = this.AutopilotController.GetUserChoice(
                "I found multiple possible session files. Which one should I use?",
                sessionFileCandidates.ToArray());
            if (this.IsCanceled || userChoice < 0 || userChoice >= sessionFileCandidates.Count)
            {
                return false;
            }

            applicationCandidate.SessionFilePath = sessionFileCandidates[userChoice];
            return true;
        }

        /// <summary>
        /// True when the executable is a Java batch or cmd file whose java executable path could be
        /// resolved; javaPath is null otherwise.
        /// </summary>
        private bool IsJavaApp(ApplicationCandidate candidate, out string javaPath)
        {
            if (!this.TryGetJavaExecutable(candidate, out javaPath))
            {
                return false;
            }
            this.Logger.LogInformation(StudioLoggerConsts.AI, "Found potential java bat/cmd");
            return true;
        }

        private bool TryGetJavaExecutable(ApplicationCandidate candidate, out string javaPath)
        {
            javaPath = null;
            // The launch command taken from the batch file is what the java path is resolved from.
            if (!this.mJavaAppInfoService.IsJavaBatchFile(candidate.ExecutablePath, out var javaLaunchCommand))
            {
                return false;
            }
            // javaPath is passed by ref, so the service may fill it in; on failure the method
            // still returns false.
            if (!this.mJavaAppInfoService.TryResolveJavaPath(javaLaunchCommand, ref javaPath))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Asks a yes/no question; a plain "no" gets an acknowledgement, while a cancel returns
        /// false without one.
        /// </summary>
        private bool ConfirmAdd(string appType, string appName)
        {
            string prompt = $"Add {appType} application '{appName}' to the project?";
            if (this.AutopilotController.GetConfirmation(prompt))
            {
                return true;
            }
            if (!this.IsCanceled)
            {
                this.AutopilotController.AddResponse("Ok, I won't add the application.");
            }
            return false;
        }

        /// <summary>
        /// Medium and High matches ask only when the confirmation verbosity is at least that level;
        /// any other confidence (Exact, Low, None) always asks.
        /// </summary>
        private bool ShouldShowAddConfirmation(FuzzyMatchConfidence confidence)
        { 
            switch (confidence)
            {
                case FuzzyMatchConfidence.Medium:
                    return this.VerbosityAtLeast(ConfirmationVerbosity.Medium);
                case FuzzyMatchConfidence.High:
                    return this.VerbosityAtLeast(ConfirmationVerbosity.High);
                default:
                    return true;
            }
        }

        /// <summary>
        /// Fallback when automatic detection fails or is rejected: the user picks Windows, Web or
        /// Text, and the index selects the matching manual path.
        /// </summary>
        private bool TryManualAdd(string appName)
        {
            var prompt = $"What type of application is '{appName}'?";
            var appType = this.AutopilotController.GetUserChoice(prompt, new string[] { "Windows", "Web", "Text" });
            if (this.IsCanceled)
            {
                return false;
            }
            switch (appType)
            {
                case 0:
                    return TryManualAddWindows(appName);
                case 1:
                    return TryManualAddWeb(appName);
                case 2:
                    return TryManualAddText(appName);
                // Any index outside 0..2, such as a dismissed choice, ends without adding.
                default:
                    return false;
            }
        }
        /// <summary>
        /// Runs the browse-file workflow with a prompt and the .exe filter, then builds a plain
        /// Windows adapter model from the chosen file at Exact confidence.
        /// </summary>
        private bool TryManualAddWindows(string appName)
        {
            var browseWorkflow = this.ExecuteWorkflow<IBrowseFileWorkflow>(new object[]
            {
                $"I can't find the '{appName}' windows application. Will you find it for me?",
                FileFilterConstants.EXE_FILE_FILTER
            });

            // A canceled or empty browse result stops the add.
            if (IsCanceled || string.IsNullOrWhiteSpace(browseWorkflow.SelectedFilePath))
            {
                return false;
            }

            var exePath = browseWorkflow.SelectedFilePath;
            CreateAdapterModel createModel = new CreateWindowsAdapterModel
            {
                Path = exePath,
                InitMode = AdapterInitMode.OpenAndInterrogate,
                CreateName = Path.GetFileNameWithoutExtension(exePath)
            };
            var appDetails = new AppDetails("Windows", createModel.CreateName, FuzzyMatchConfidence.Exact, createModel);
            return ProcessSelected(appDetails);
        }

        /// <summary>
        /// Takes a URL typed by the user and names the web adapter after its domain.
        /// </summary>
        private bool TryManualAddWeb(string appName)
        {
            var url = this.AutopilotController.GetUserInput($"I can't find the '{appName}' web application. Will you enter the URL for me?");
            if (this.IsCanceled || string.IsNullOrWhiteSpace(url))
            {
                return false;
            }

            var domain = string.Empty;
            var _ = string.Empty;
            // IsUrl's return value is ignored; only whether it produced a domain matters.
            this.mUrlHelper.IsUrl(url, out domain, out _);
            // When no domain is found, the app name without spaces is used, so "My Portal" becomes
            // "MyPortal".
            if (string.IsNullOrWhiteSpace(domain))
            {
                domain = appName.Replace(" ", "");
            }
            var createModel = new CreateWebAdapterModel()
            {
                StartPage = url,
                CreateName = domain,
                InitMode = AdapterInitMode.OpenAndInterrogate
            };
            var appDetails = new AppDetails("Web", createModel.CreateName, FuzzyMatchConfidence.Exact, createModel);
            return ProcessSelected(appDetails);
        }

        /// <summary>
        /// Lets the user browse to a .lnk shortcut or an executable for a text emulator, checks it
        /// for an HLLAPI DLL, gets the session file, and builds the text adapter model at Exact
        /// confidence.
        /// </summary>
        private bool TryManualAddText(string appName)
        {
            var browseWorkflow = this.ExecuteWorkflow<IBrowseFileWorkflow>(new object[]
            {
                $"I can't find the '{appName}' text application. Will you find it for me?",
                FileFilterConstants.SHORTCUT_FILE_FILTER
            });

            if (IsCanceled || string.IsNullOrWhiteSpace(browseWorkflow.SelectedFilePath))
            {
                return false;
            }

            string exePath;
            string arguments = null;
            var filePath = browseWorkflow.SelectedFilePath;
            // Shortcuts are read with ShellLink so both the target and its command-line arguments
            // are known; the arguments feed the session file lookup from arguments.
            if (filePath.EndsWith(".lnk", StringComparison.OrdinalIgnoreCase))
            {
                Shortcut shortcut = Shortcut.ReadFromFile(filePath);
                // Uses the target from the shortcut's ID list, falling back to the relative path
                // stored in its string data.
                exePath = shortcut.LinkTargetIDList?.Path ?? shortcut.StringData?.RelativePath;
                arguments = shortcut.StringData?.CommandLineArguments;
            }
            else
            {
                exePath = filePath;
            }
            // A shortcut whose target cannot be read ends the add here without a message.
            if (string.IsNullOrWhiteSpace(exePath))
            {
                return false;
            }
                    
            // WorkingDirectory is set to the exe's own folder, so IsTextApp's second lookup is
            // always skipped for manual text adds.
            var applicationCandidate = new ApplicationCandidate()
            {
                UserProvidedName = appName,
                ExecutablePath = exePath,
                Arguments = arguments,
                WorkingDirectory = Path.GetDirectoryName(exePath)
            };

            // IsTextApp already catches InvalidOperationException and shows an error; this handler
            // only guards against one escaping that call.
            bool isTextApp;
            try
            {
                isTextApp = this.IsTextApp(applicationCandidate);
            }
            catch (InvalidOperationException)
            {
                return false;
            }
            // This is the only text-app failure in this method that explains itself to the user.
            if (!isTextApp)
            {
                this.AutopilotController.AddResponse("The selected application does not appear to be a text emulator. No HLLAPI DLL was found.");
                return false;
            }

            if (!TryGetTextSessionFile(applicationCandidate))
            {
                return false;
            }
            // Same model shape as the automatic text branch in AddApplication.
            var pnfModel = new CreateTextAdapterModel { DllPath = applicationCandidate.HllDllPath, HllApiFunctionName = applicationCandidate.HllApiFunctionName,
                WindowStartupConfig = new WindowStartupConfigModel { Enabled = true, ExePath = applicationCandidate.ExecutablePath, Arguments = applicationCandidate.SessionFilePath },
                InitMode = AdapterInitMode.OpenAndInterrogate,
                CreateName = Path.GetFileNameWithoutExtension(applicationCandidate.ExecutablePath)
            };

            var appDetails = new AppDetails("Text", pnfModel.CreateName, FuzzyMatchConfidence.Exact, pnfModel);
            return ProcessSelected(appDetails);
        }

        /// <summary>
        /// Common last step for every path: the unique-name workflow turns the proposed name into
        /// one unused in the project, and that name replaces the model's CreateName before the
        /// adapter is created.
        /// </summary>
        private bool ProcessSelected(AppDetails appDetails)
        {
            // The proposed CreateName is the workflow's only input.
            var uniqueNameWorkflow = this.ExecuteWorkflow<IUniqueProjectItemNameWorkflow>(new object[] { appDetails.CreateName });
            if (IsCanceled || string.IsNullOrWhiteSpace(uniqueNameWorkflow.NewName))
            {
                return false;
            }

            // This changes the shared model object; AppDetails.CreateName keeps the original
            // proposal.
            appDetails.CreateModel.CreateName = uniqueNameWorkflow.NewName;
            return TryCreateAdapter(appDetails.CreateModel, appDetails.AppType);
        }

        /// <summary>
        /// Immutable record of one candidate: type label, proposed name, match confidence and the
        /// model to build. A null AppType marks the "None of these" entry in the choice list.
        /// </summary>
        internal class AppDetails
        {
            public AppDetails(string appType, string createName, FuzzyMatchConfidence confidence, CreateAdapterModel createModel)
            { 
                this.AppType = appType; 
                this.CreateName = createName; 
                this.Confidence = confidence;
                this.CreateModel = createModel;
            }
            public string AppType {  get; }
            public string CreateName { get;  }
            public FuzzyMatchConfidence Confidence { get;  }
            public CreateAdapterModel CreateModel { get;  }
        }
    }
}
