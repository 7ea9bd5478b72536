using RaltaRix;
using RaltaRix.Design;
using RaltaRix.Utils.Extensions;
using Torrovio.Core.ComponentServices;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Reflection;

namespace Torrovio.RASL.Design {
    /// <summary>
    /// Default placeholder for all raltarix controls
    /// </summary>
    [DesignerCategory("Code")]
    public class PlaceholderComponent : System.ComponentModel.Component, IPlaceholderComponent {
        #region IPlaceholder Members

        /// <summary>
        /// Both null and empty names throw ArgumentNullException. A name the control type lacks
        /// returns null, not an exception.
        /// </summary>
        public PropertyInfo GetProperty(string propertyName) {
            if (string.IsNullOrEmpty(propertyName)) {
                throw new ArgumentNullException(nameof(propertyName));
            }

            // Every lookup resolves the control type again, so the placeholder must be sited on
            // each call.
            Type controlType = this.GetControlType();

            return controlType.GetProperty(propertyName);
        }

        /// <summary>
        /// Reflection's GetMethod throws AmbiguousMatchException when the control type has
        /// overloads of the name.
        /// </summary>
        public MethodInfo GetMethod(string methodName) {
            if (string.IsNullOrEmpty(methodName)) {
                throw new ArgumentNullException(nameof(methodName));
            }

            Type controlType = this.GetControlType();

            return controlType.GetMethod(methodName);
        }

        public EventInfo GetEvent(string eventName) {
            if (string.IsNullOrEmpty(eventName)) {
                throw new ArgumentNullException(nameof(eventName));
            }

            Type controlType = this.GetControlType();

            return controlType.GetEvent(eventName);
        }

        /// <summary>
        /// Only public instance members are listed. Static members of the control type never
        /// appear.
        /// </summary>
        public IEnumerable<PropertyInfo> GetProperties() {
            Type controlType = this.GetControlType();

            return controlType.GetProperties(BindingFlags.Instance | BindingFlags.Public);
        }

        public IEnumerable<MethodInfo> GetMethods() {
            Type controlType = this.GetControlType();

            return controlType.GetMethods(BindingFlags.Instance | BindingFlags.Public);
        }

        public IEnumerable<EventInfo> GetEvents() {
            Type controlType = this.GetControlType();

            return controlType.GetEvents(BindingFlags.Instance | BindingFlags.Public);
        }

        /// <summary>
        /// Returns a JSON string represnting the UI element's information for the current placeholder instance.
        /// This includes "Tag Name", "Class Name", "Controls" and "Syntax".
        /// </summary>
        /// <returns>A JSON string represnting the UI element's information for the current placeholder instance.</returns>
        public string GetUIElementJson() {
            return this.UIElementJson;
        }

        /// <summary>
        /// A JSON string representing the UI element's information for the current placeholder instance.
        /// </summary>
        public string UIElementJson { get; set; }

        /// <summary>
        /// Indicates if the current placeholder control causes a platform transition.
        /// </summary>
        public bool CausesTransition { get; set; }

        /// <summary>
        /// Returns a Type object for the placeholders's control.
        /// </summary>
        /// <returns></returns>
        private Type GetControlType() {
            // The type is chosen through services from the site, so an unsited placeholder has no
            // way to resolve it.
            if (Site == null) {
                throw new ApplicationException("Placeholder not sited");
            }

            IComponentInfoService componentInfoService = Site.GetService<IComponentInfoService>(true);
            ComponentIdentity id = componentInfoService.GetUniqueId(this);

            // A parent that is a web-app test adapter extension gets the web control type. Any
            // other parent gets the general control type.
            return Site
                    .GetService<ITypeResolutionService>(true)
                    .GetType(
                        componentInfoService.IsDesignComponentKind(
                            id.ParentId,
                            DesignComponentKind.RaltaRixTestAdapterExtension,
                            DesignComponentSubKind.WebApp)
                        ? "RaltaRix.Adapters.Web.WebBase.Controls.WebControl"
                        : "RaltaRix.Adapters.Controls.Control");
        }

        #endregion
    }
}
