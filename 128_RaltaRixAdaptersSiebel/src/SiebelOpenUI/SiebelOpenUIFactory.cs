/*
 * Decides whether a browser document hosts an OpenUI page and, if so, replaces default HTML
 * element targets with view, control, list and navigation targets. CreateTarget runs a small
 * detection script only once per document and caches the answer in a document property. On the
 * first positive answer it also runs the loader script and subscribes a parent-resolution handler.
 * For each element it then asks page script for a JSON identity and passes the decoded object to
 * CreateSiebelTarget, which picks the target class from the parsed type numbers.
 * SiebelOpenUIHelper supplies the view, list and nav lookups and reads the same cached property.
 */
namespace RaltaRix.Adapters.Siebel.SiebelOpenUI
{
    using System;
    using System.Collections.Generic;
    using RaltaRix;
    using RaltaRix.Adapters;
    using RaltaRix.Diagnostics;
    using RaltaRix.Adapters.Virtual;
    using RaltaRix.Adapters.Web;

    /// <summary>
    /// IEBrowser.Document -> SiebelOpenUIView.
    /// This target will only be loaded if Siebel Open UI is detected
    /// </summary>
    [TargetFactoryAttribute("SiebelOpenUIFactory", "iexplore.exe", new string[] { })]
    public class SiebelOpenUIFactory : BaseVirtualTargetFactory
    {
        // Type library name that Initialize registers as a build reference on the adapter.
        private const string OPENUI_TLB = "RaltaRix.Adapters.SiebelOpenUI.Interfaces.tlb";
        //OBSERVATION: overriding Initialize allows you to set custom properties before your target is exposed
        public override void Initialize(ITarget target)
        {
            // OBSERVATION: set target properties here before you expose Standard, High Level or Low Level interfaces
            base.Initialize(target);
            // Runs after base initialization, so the adapter already exists when the reference is
            // added.
            this.Adapter.AddBuildReference(OPENUI_TLB);
        }

        // OBSERVATION: This method is responsible for creating the target only!
        /// <summary>
        /// If the html document has the SiebelOpenUIHelper.OpenUiProperty property, then we use it to determine if this Siebel OpenUI is an OpenUI target
        /// If it does not have the IsOpenUI property, then we use Javascript to determine if the Siebel application is OpenUI or not
        /// If it is, then we add the JavaScript to the document and subscribe the ResolveParent handler
        /// </summary>
        /// <param name="targetType"></param>
        /// <param name="defaultTarget"></param>
        /// <returns></returns>
        public override ITarget CreateTarget(Type targetType, ITarget defaultTarget)
        {
            // Only requests for plain HTML element targets are handled; any other type falls
            // through to the final null, so the default factory is used.
            if (targetType == typeof(HtmlElement))
            {
                if (defaultTarget is HtmlElement)
                {
                    HtmlElement htmlElement = (HtmlElement)defaultTarget;
                    HtmlDocument htmlDocument = htmlElement.Document;

                    // Defaults to false, so a document whose detection fails is treated as not
                    // OpenUI.
                    bool isOpenUI = false;
                    //before calling the JS for testing for OpenUI, add the script if it doesn't already have SiebelOpenUIHelper.IsOpenUiProperty
                    if (htmlDocument.HasProperty(SiebelOpenUIHelper.OpenUiProperty))
                    {
                        // Cached answer from an earlier call. Because the else branch runs only
                        // when the property is absent, script injection and the handler
                        // subscription happen at most once per document.
                        isOpenUI = htmlDocument.GetProperty<bool>(SiebelOpenUIHelper.OpenUiProperty);
                    }
                    else
                    {
                        // The test function must be defined in the page before the next line can
                        // invoke it by name.
                        LoadTestForSiebelOpenUiJavaScript(htmlDocument);

                        // The test returns window.IsOpenUI() when the page defines that function
                        // and false otherwise.
                        isOpenUI = (bool)htmlDocument.InvokeScript("raltarix_TestForOpenUI");

                        // Caching before the OpenUI branch means a negative answer is stored too,
                        // and later elements of a non-OpenUI document skip detection entirely.
                        htmlDocument.SetProperty<bool>(SiebelOpenUIHelper.OpenUiProperty, isOpenUI);

                        if(isOpenUI == true)
                        {
                            // Only a warning is traced here; the setting is not changed.
                            if (Adapter.EnableMatchInProcess == true)
                            {
                                Diagnostic.TraceWarning(TraceCategory.WEB, this.Adapter, this, "SiebelOpenUIFactory.CreateTarget: With In-process matching enabled, some OpenUI controls may not match correctly. It is strongly recommended that you change the adapter's 'EnableMatchInProcess' property to false for OpenUI.");
                            }

                            //subscribe resolve parent handler
                            LoadSiebelOpenUiJavaScript(htmlDocument);

                            // Subscribed once per document, since this branch runs only on the
                            // first detection.
                            htmlDocument.SubscribeResolveParent(ResolveParentHandler);
                        }
                    }

                    // Covers both a cached false and a freshly detected false; returning null
                    // hands the element back to the default HTML implementation.
                    if (isOpenUI == false)
                    {
                        return null;
                    }

                    // OBSERVATION: Perhaps the most common way to create a target is to send some Javascript to determine what this target should be)
                    try
                    {
                        // Asks page script to describe this particular element, passing its native
                        // DOM object; the result is a JSON string.
                        string isSiebelUIControlJson = (string)htmlDocument.InvokeScript("raltarix_getOpenUIIdentity", htmlElement.NativeObject);

                        // Newtonsoft.Json maps the JSON keys onto SiebelOpenUITypeObject. The type
                        // fields arrive as strings and are parsed later.
                        SiebelOpenUITypeObject siebelOpenUIType = Newtonsoft.Json.JsonConvert.DeserializeObject<SiebelOpenUITypeObject>(isSiebelUIControlJson);

                        // Elements the script does not mark as controls stay ordinary HTML
                        // elements.
                        if (siebelOpenUIType.isSiebelUIControl == true)
                        {
                            return CreateSiebelTarget(siebelOpenUIType, htmlElement);
                        }
                        else //is not a siebel ui control 
                        {
                            return null;
                        }
                    }
                    catch (Exception e)
                    {
                        //diagnostic
                        Diagnostic.PublishException(e);
                    }
                }
            }

            // OBSERVATION: you may return null, at which time the default/base implementation will be used (i.e. Html->HtmlElement)
            return null; 
        }

        // An empty array, not null, so no extra files are injected for this factory.
        public override FileToInject[] FilesToInject
        {
            get { return new FileToInject[] { }; }
        }

        // OBSERVATION: Custom target factories should not override these. Instead, override FilesToInject, which inherits these.
        protected override FileToInject[] VirtualTranslatorFilesToInject
        {
            // Null for the translator-level list, per the note above; only FilesToInject is meant
            // to be customised.
            get { return null; }
        }

        /// <summary>
        /// This is a handler for the ResolveParent event that occurs on html elements. 
        /// If the element is a child of the view in Siebel Open UI then we set the parent of the html element when we create it so 
        /// that we know that it is a child of the targets on a Siebel UI view
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void ResolveParentHandler(object sender, ResolveParentEventArgs args)
        {
            //if the html element is a child of the current view then we set the parent target and when we create the html element, it will have the parent set
            if (args.Target != null)
            {
                // Only elements that page script reports as children of the current view get a
                // parent; others keep whatever parent the default resolution gives.
                if (SiebelOpenUIHelper.IsElementViewChild(args.Target) == true)
                {
                    // The view target is looked up, or created and registered, through the
                    // document, so every view child resolves to that one view target.
                    args.ParentTarget = SiebelOpenUIHelper.GetTargetForCurrentView(args.Target.Document);
                }
            }
        }

        /// <summary>
        /// Loads the javascript from the siebel open ui installation directory
        /// </summary>
        /// <param name="htmlDocument"></param>
        private void LoadSiebelOpenUiJavaScript(HtmlDocument htmlDocument)
        {
            try
            {
                // The loader lives under the runtime product location, in a fixed relative folder.
                string studioRuntimeProductLocation = ((Adapter)Adapter).StudioRuntimeProductLocation;

                // For example, a product location of C:\R gives
                // C:\R\JavaScript\OpenUI\RaltaRix.JavaScriptLoader.js after the next line.
                string parentDirectory = System.IO.Path.Combine(studioRuntimeProductLocation, "JavaScript\\OpenUI");

                string pathToScript = System.IO.Path.Combine(parentDirectory, "RaltaRix.JavaScriptLoader.js");

                Diagnostic.TraceVerbose(TraceCategory.WEB, this.Adapter, this, "SiebelOpenUIFactory.LoadSiebelOpenUiJavaScript: loading " + pathToScript);
                // Read as UTF-8 and executed whole in the page. It runs before any of the other
                // raltarix_ page functions are invoked on that document.
                string scriptContent = System.IO.File.ReadAllText(pathToScript, System.Text.Encoding.UTF8);
                
                htmlDocument.ExecuteScript(scriptContent, "javascript");
                Diagnostic.TraceInfo(TraceCategory.WEB, this.Adapter, this, "SiebelOpenUIFactory.LoadSiebelOpenUiJavaScript: Script loaded");
            }
            catch (Exception e)
            {
                // Failures such as a missing file are published, not rethrown. CreateTarget then
                // continues, and its own later script calls take their own catch paths.
                Diagnostic.PublishException(e);
            }
        }

        /// <summary>
        /// Loads the javascript that tests whether the document is Siebel Open UI
        /// </summary>
        /// <param name="htmlDocument"></param>
        private void LoadTestForSiebelOpenUiJavaScript(HtmlDocument htmlDocument)
        {
            try
            {
                // Defines raltarix_TestForOpenUI as a global in the page. It returns false when
                // the page has no IsOpenUI function, so detection does not throw in ordinary
                // pages.
                htmlDocument.ExecuteScript("var raltarix_TestForOpenUI = function(){ if (window.IsOpenUI != undefined) { return window.IsOpenUI(); } return false; }", "javascript");
                Diagnostic.TraceInfo(TraceCategory.WEB, this.Adapter, this, "SiebelOpenUIFactory.LoadTestForSiebelOpenUiJavaScript: Script loaded");
            }
            catch (Exception e)
            {
                Diagnostic.PublishException(e);
            }
        }

        /// <summary>
        /// Creates the actual target, depending on the type of the object
        /// </summary>
        /// <param name="siebelOpenUIObject"></param>
        /// <returns></returns>
        private ITarget CreateSiebelTarget(SiebelOpenUITypeObject siebelOpenUIObject, HtmlElement htmlElement)
        {
            // Returns a target for View, Control, List or NavControl identities, and null for any
            // parse failure, missing view, or unknown type. Each failure is traced, except a
            // Control whose view lookup returns null.
            int typeInt = -1;
            // The type codes come from JSON as strings; text such as "abc" or a null value fails
            // the parse, which is traced and then null is returned.
            if(Int32.TryParse(siebelOpenUIObject.siebelType, out typeInt) == true)
            {
                // The cast accepts any integer; numbers outside the enum reach the default case.
                SiebelOpenUIType type = (SiebelOpenUIType)typeInt;

                // The same IPC address is passed to whichever target class is built below.
                Torrovio.Remoting.IpcUri ipcUri = new Torrovio.Remoting.IpcUri(siebelOpenUIObject.uri.ProcessId, siebelOpenUIObject.uri.BrokerId, siebelOpenUIObject.uri.TranslatorId, siebelOpenUIObject.uri.ObjectId);

                switch(type)
                {
                    // View targets wrap the element itself; no existing-target check is made in
                    // this branch.
                    case SiebelOpenUIType.View:
                        Diagnostic.TraceVerbose(TraceCategory.WEB, this.Adapter, this, "SiebelOpenUIFactory.CreateSiebelTarget: Creating SiebelOpenUIView target");
                        // Targets are built through TargetContainer and then initialized, instead
                        // of being constructed directly.
                        SiebelOpenUIViewTarget siebelViewTarget = (SiebelOpenUIViewTarget)TargetContainer.CreateTarget(typeof(SiebelOpenUIViewTarget));
                        siebelViewTarget.Initialize(htmlElement.Adapter, htmlElement.Process, htmlElement.InternetExplorerServer as InternetExplorerServerVirtualContainer, htmlElement.Browser, htmlElement.Document, htmlElement.NativeObject, ipcUri);
                        
                        return siebelViewTarget;
                    case SiebelOpenUIType.Control:

                        // Control targets also need the control subtype, parsed the same way as
                        // the main type.
                        int controlTypeInt = -1;
                        if(Int32.TryParse(siebelOpenUIObject.siebelControlType, out controlTypeInt) == true)
                        {
                            SiebelControlType controlType = (SiebelControlType)controlTypeInt;

                            Diagnostic.TraceVerbose(TraceCategory.WEB, this.Adapter, this, $"SiebelOpenUIFactory.CreateSiebelTarget: Creating SiebelOpenUIControl target.  Control type is {controlType}, Uri {ipcUri}");

                            // A control is always tied to the current view target, which is looked
                            // up or created here.
                            SiebelOpenUIViewTarget currentViewTarget = SiebelOpenUIHelper.GetTargetForCurrentView(htmlElement.Document);

                            // When no view target is available the switch breaks and null is
                            // returned; the helper has already traced why.
                            if (currentViewTarget != null)
                            {
                                SiebelOpenUIControlTarget controlTarget = (SiebelOpenUIControlTarget)TargetContainer.CreateTarget(typeof(SiebelOpenUIControlTarget));
                                controlTarget.Initialize(htmlElement.Adapter, htmlElement.Process, htmlElement.InternetExplorerServer as InternetExplorerServerVirtualContainer, htmlElement.Browser, htmlElement.Document, htmlElement.NativeObject, ipcUri, controlType, currentViewTarget);
                                
                                return controlTarget;
                            }
                        }
                        else
                        {
                            Diagnostic.TraceError(TraceCategory.WEB, this.Adapter, this, $"SiebelOpenUIFactory.CreateSiebelTarget: Unable to parse JSON siebelControlType with value '{siebelOpenUIObject.siebelControlType ?? "(null)"}'");
                        }
                        // Reached by a failed subtype parse or a missing view, and both end in the
                        // final null.
                        break;

                    case SiebelOpenUIType.List:

                        // OBSERVATION - Lists are children of the List Applet

                        // 1.) Get the List element for the 'OpenUi control'
                        mshtml.IHTMLElement listElement = SiebelOpenUIHelper.GetListNativeObjectForElement(htmlElement);
                        // The target is built for the containing list element, not the element
                        // passed in, so all cells of one list share one list target.
                        if (listElement != null)
                        {
                            // OBSERVATION - We want to make sure that we don't find the target that the runtime thinks should be uro, we want one
                            // that we determine based on various factors

                            HtmlElement target = null;
                            //if the default html element was the List element, then this is a SiebelOpenUIList target, so we do nothing
                            bool result = htmlElement.Document.TryGetTarget(listElement, out target);
                            // A target may already exist for the list element, either one built by
                            // this branch earlier or a default HTML target.
                            if(result == true)
                            {
                                // A default HTML target is ignored by resetting result, so a list
                                // target replaces it. An existing list target is returned as it
                                // is.
                                if (!(target is SiebelOpenUIListTarget))
                                {
                                    result = false;
                                    Diagnostic.TraceVerbose(TraceCategory.WEB, this.Adapter, this, "SiebelOpenUIFactory.CreateSiebelTarget: Default target found for ListApplet DIV element.  Creating new list target");
                                }
                                else
                                {
                                    Diagnostic.TraceVerbose(TraceCategory.WEB, this.Adapter, this, "SiebelOpenUIFactory.CreateSiebelTarget: List target already exists for ListApplet DIV.  Returning existing target");
                                }
                            }
                            else
                            {
                                Diagnostic.TraceVerbose(TraceCategory.WEB, this.Adapter, this, "SiebelOpenUIFactory.CreateSiebelTarget: No target yet created for the ListApplet DIV element.  Creating new list target");
                            }

                            // Reached when no target existed or only a default one did.
                            if (result == false)
                            {
                                // 2.) find the current view
                                SiebelOpenUIViewTarget viewTarget = SiebelOpenUIHelper.GetTargetForCurrentView(htmlElement.Document);
                                // A list target needs its view; without one the branch returns
                                // null.
                                if (viewTarget != null)
                                {
                                    // 3.) create a list
                                    SiebelOpenUIListTarget listTarget = null;
                                    // It wraps listElement, the containing list, and is tied to
                                    // viewTarget.
                                    listTarget = (SiebelOpenUIListTarget)TargetContainer.CreateTarget(typeof(SiebelOpenUIListTarget));
                                    listTarget.Initialize(htmlElement.Adapter, htmlElement.Process, htmlElement.InternetExplorerServer as InternetExplorerServerVirtualContainer, htmlElement.Browser, htmlElement.Document, listElement, ipcUri, viewTarget);

                                    target = listTarget;

                                    Diagnostic.TraceVerbose(TraceCategory.WEB, this.Adapter, this, "SiebelOpenUIFactory.CreateSiebelTarget: SiebelOpenUIListTarget created");
                                }
                                else
                                {
                                    Diagnostic.TraceError(TraceCategory.WEB, this.Adapter, this, $"SiebelOpenUIFactory.CreateSiebelTarget: View target could not be found or created for ListApplet DIV element with id {(String.IsNullOrEmpty(listElement.id) == false ? listElement.id : "(no id property)")}");
                                    return null;
                                }
                            }

                            // Either the existing list target or the one just created.
                            return target;
                        }
                        else
                        {
                            Diagnostic.TraceError(TraceCategory.WEB, this.Adapter, this, $"SiebelOpenUIFactory.CreateSiebelTarget: ListApplet DIV not found for element with tagName {htmlElement.TagName} and id {(String.IsNullOrEmpty(htmlElement.Id) == false ? htmlElement.Id : "(no id property)")}");
                            break;
                        }
                    // Navigation targets follow the list pattern, except that a view is needed
                    // only for view children.
                    case SiebelOpenUIType.NavControl:

                        int navControlTypeInt = -1;
                        // The navigation style string is parsed the same way as the other type
                        // codes.
                        if (Int32.TryParse(siebelOpenUIObject.siebelNavStyle, out navControlTypeInt) == true)
                        {
                            SiebelNavStyle navStyle = (SiebelNavStyle)navControlTypeInt;

                            bool result = false;
                            mshtml.IHTMLElement navControlElement = null;
                            HtmlElement target = null;

                            // 1.) Get the navControl element for the 'OpenUi control'
                            navControlElement = SiebelOpenUIHelper.GetNavControlObjectForElement(htmlElement);
                            // If no containing nav element is found, result stays false. A nav
                            // target is then still built with a null native object.
                            if (navControlElement != null)
                            {
                                // The existing-target rule is the same as for lists: keep a
                                // SiebelOpenUINavTarget, replace anything else.
                                result = htmlElement.Document.TryGetTarget(navControlElement, out target);
                                if (result == true)
                                {
                                    if (!(target is SiebelOpenUINavTarget))
                                    {
                                        result = false;
                                        Diagnostic.TraceVerbose(TraceCategory.WEB, this.Adapter, this, "SiebelOpenUIFactory.CreateSiebelTarget: Default target found for NavControl DIV element.  Creating new nav target");
                                    }
                                    else
                                    {
                                        Diagnostic.TraceVerbose(TraceCategory.WEB, this.Adapter, this, $"SiebelOpenUIFactory.CreateSiebelTarget: NavControl target already exists for NavControl DIV.  Returning existing target");
                                    }
                                }
                                else
                                {
                                    Diagnostic.TraceVerbose(TraceCategory.WEB, this.Adapter, this, "SiebelOpenUIFactory.CreateSiebelTarget: No target yet created for the NavControl DIV element.  Creating new nav target");
                                }
                            }
                            else
                            {
                                Diagnostic.TraceError(TraceCategory.WEB, this.Adapter, this, $"SiebelOpenUIFactory.CreateSiebelTarget: NavControl DIV not found for element with tagName {htmlElement.TagName} and id {(String.IsNullOrEmpty(htmlElement.Id) == false ? htmlElement.Id : "(no id property)")}");
                            }

                            if (result == false)
                            {
                                SiebelOpenUIViewTarget viewTarget = null;

                                // 2.) find the current view
                                if (siebelOpenUIObject.isViewChild == true)
                                {
                                    // Needed only when the identity marks the nav control as a
                                    // view child. Otherwise viewTarget stays null and is passed on
                                    // as null.
                                    viewTarget = SiebelOpenUIHelper.GetTargetForCurrentView(htmlElement.Document);
                                    if (viewTarget == null)
                                    {
                                        Diagnostic.TraceError(TraceCategory.WEB, this.Adapter, this, $"SiebelOpenUIFactory.CreateSiebelTarget: View target could not be found or created for NavControl with URI {siebelOpenUIObject.uri}");
                                        return null;
                                    }
                                }

                                // 3.) create a nav.
                                SiebelOpenUINavTarget navTarget = null;
                                navTarget = (SiebelOpenUINavTarget)TargetContainer.CreateTarget(typeof(SiebelOpenUINavTarget));
                                // Gets both the view (possibly null) and the isViewChild flag,
                                // along with the parsed nav style.
                                navTarget.Initialize(htmlElement.Adapter, htmlElement.Process, htmlElement.InternetExplorerServer as InternetExplorerServerVirtualContainer, htmlElement.Browser, htmlElement.Document, navControlElement, ipcUri, viewTarget, siebelOpenUIObject.isViewChild, navStyle);

                                target = navTarget;

                                Diagnostic.TraceVerbose(TraceCategory.WEB, this.Adapter, this, "SiebelOpenUIFactory.CreateSiebelTarget: SiebelOpenUINavTarget created");
                            }

                            return target;
                        }
                        else
                        {
                            Diagnostic.TraceError(TraceCategory.WEB, this.Adapter, this, $"SiebelOpenUIFactory.CreateSiebelTarget: Unable to parse JSON siebelNavStyle with value '{siebelOpenUIObject.siebelNavStyle ?? "(null)"}'");
                        }
                        break;
                    // Parsed numbers with no matching case are traced with their enum text and
                    // give null.
                    default:
                        Diagnostic.TraceError(TraceCategory.WEB, this.Adapter, this, $"SiebelOpenUIFactory.CreateSiebelTarget: Cannot create Siebel target for SiebelType {type}.  Type is unknown");
                        break;
                }
            }
            else
            {
                // A failed main type parse skips the switch and returns null.
                Diagnostic.TraceError(TraceCategory.WEB, this.Adapter, this, $"SiebelOpenUIFactory.CreateSiebelTarget: Unable to parse JSON siebelType with value '{siebelOpenUIObject.siebelType ?? "(null)"}'");
            }

            // Single fallback for every break above.
            return null;
        }

        /// <summary>
        /// Used to convert from JSON to C# objects when accessing siebel OpenUI 
        /// </summary>
        internal class SiebelOpenUITypeObject
        {
            /// <summary>
            /// False makes CreateTarget return null without calling CreateSiebelTarget.
            /// </summary>
            public bool isSiebelUIControl { get; set; }
            /// <summary>
            /// Holds the process, broker, translator and object ids used to build the IPC address.
            /// </summary>
            public Torrovio.Remoting.IpcUri uri { get; set; }
            /// <summary>
            /// Numeric code kept as a string; CreateSiebelTarget parses it and casts it to
            /// SiebelOpenUIType.
            /// </summary>
            public String siebelType { get; set; }
            /// <summary>
            /// Read only for Control identities.
            /// </summary>
            public String siebelControlType { get; set; }
            /// <summary>
            /// Read only for NavControl identities.
            /// </summary>
            public String siebelNavStyle { get; set; }
            /// <summary>
            /// Read only for NavControl identities; it decides whether a view target is required.
            /// </summary>
            public bool isViewChild { get; set; }
        }
    }
}
