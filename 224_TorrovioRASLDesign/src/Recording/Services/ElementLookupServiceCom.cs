/*
 * Searches the live UI Automation tree under an application's main window for an element that
 * matches a recorded UIElement, and returns it wrapped as a new UIElement. FindMatch starts from
 * the element for the window handle and picks which recorded value to compare: Name first for web
 * applications, Id first for Windows applications. FindElementByProperty then does a recursive
 * depth-first walk of the control view, applying the same preference to each live node and also
 * requiring the control type to match. Only the injected services are kept as state.
 */
using System;
using Torrovio.Core.Services;
using Torrovio.Design;
using Torrovio.RaltaRix;
using Torrovio.RASL.Design.Recording.ViewModels;
using Torrovio.Shared;
using UIAutomationClient;
using RaltaRix.Design;
using Torrovio.Core;
using Torrovio.RASL.Design.Recording.Models;
namespace Torrovio.RASL.Design.Recording.Services
{
    [Service(typeof(IElementLookupService), ServiceType.Singleton)]
    public class ElementLookupServiceCom : IElementLookupService
    {
        private readonly IUIElementFactory mUIElementFactory;
        private readonly IComUIAutomationProvider mComUIAutomationProvider;
        private readonly ILogger mLogger;
        public ElementLookupServiceCom(IUIElementFactory uiElementFactory, IComUIAutomationProvider comUIAutomationProvider, ILogger logger)
        {
            mUIElementFactory = uiElementFactory;
            mComUIAutomationProvider = comUIAutomationProvider;
            mLogger = logger;
        }
        /// <summary>
        /// Throws when uiElement is null; returns null when the handle is zero or no element in the
        /// tree matches.
        /// </summary>
        public UIElement FindMatch(UIElement uiElement, ComponentIdentity adapterId, IntPtr mainWindowHandle, bool isWebApplication)
        {
            if (uiElement == null)
            {
                throw new ArgumentNullException(nameof(uiElement));
            }

            // A zero handle is logged and reported as no match rather than thrown.
            if (mainWindowHandle == IntPtr.Zero)
            {
                mLogger.LogDebug<ElementLookupServiceCom>(RuntimeLoggerConsts.AI, $"Main window handle is zero, unable to find top-level AutomationElement");
                return null;
            }

            IUIAutomationElement rootAutomationElem;
            if (isWebApplication)
            {
                var webMainAutomationElement = mComUIAutomationProvider.GetAutomationObject().ElementFromHandle(mainWindowHandle);
                // For web, Name is preferred and Id is the fallback when Name is null or empty;
                // for example Name "" and Id "submitBtn" searches for "submitBtn".
                var matchProp = string.IsNullOrEmpty(uiElement.Name) ? uiElement.Id : uiElement.Name;
                rootAutomationElem = FindElementByProperty(webMainAutomationElement, matchProp, uiElement.ControlTypeId, TechnologyType.Web);
            }
            else
            {
                IUIAutomationElement windowsMainAutomationElement = mComUIAutomationProvider.GetAutomationObject().ElementFromHandle(mainWindowHandle);
                // For Windows the order is reversed: the automation Id is used unless it is null
                // or empty.
                var matchProp = string.IsNullOrEmpty(uiElement.Id) ? uiElement.Name : uiElement.Id;
                rootAutomationElem = FindElementByProperty(windowsMainAutomationElement, matchProp, uiElement.ControlTypeId, TechnologyType.Windows);
            }
            // The found element is wrapped through the factory together with the same automation
            // object used for the search.
            return (rootAutomationElem != null) ? mUIElementFactory.CreateCom(mComUIAutomationProvider.GetAutomationObject(), rootAutomationElem, true) : null;
        }

        /// <summary>
        ///     Tries to find the element by a property - Name or AutomationId - within the given root element.
        /// </summary>
        private IUIAutomationElement FindElementByProperty(IUIAutomationElement root, string propValue, int controlTypeId, TechnologyType technologyType)
        {
            // Stops this branch when the search value is empty, so an element whose Name and Id
            // are both empty can never be matched.
            if (root == null || string.IsNullOrEmpty(propValue))
            {
                return null;
            }
            string rootPropValue;
            if (technologyType == TechnologyType.Windows)
            {
                // Uses the same preference as FindMatch, so the recorded value is compared with
                // the same kind of live value.
                rootPropValue = string.IsNullOrEmpty(root.CurrentAutomationId) ? root.CurrentName : root.CurrentAutomationId;
            }
            else
            {
                rootPropValue = string.IsNullOrEmpty(root.CurrentName) ? root.CurrentAutomationId : root.CurrentName;
            }

            // A match needs both the text (current culture, ignoring case) and the exact control
            // type id; the root itself is tested before its children, so the window element can be
            // returned.
            if (string.Equals(rootPropValue, propValue, StringComparison.CurrentCultureIgnoreCase) && controlTypeId == root.CurrentControlType)
            {
                return root;
            }
            //Visit each child element
            IUIAutomationElement child = mComUIAutomationProvider.GetAutomationObject().ControlViewWalker.GetFirstChildElement(root);
            while (child != null)
            {
                IUIAutomationElement result = FindElementByProperty(child, propValue, controlTypeId, technologyType);
                if (result != null)
                {
                    return result;
                }
                // Moves to the next sibling; the loop ends when the walker returns null.
                child = mComUIAutomationProvider.GetAutomationObject().ControlViewWalker.GetNextSiblingElement(child);
            }
            //Failed to find the matching element
            return null;
        }
    }
}
