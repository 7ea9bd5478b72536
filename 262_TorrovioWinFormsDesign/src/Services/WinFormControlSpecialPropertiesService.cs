/*
 * Adjusts how design-time WinForms controls handle their Enabled and Visible values, walking each
 * control tree depth-first. Initialize runs once per instance. It registers a type converter on
 * Control and Button and caches reflection handles to non-public members of Control and
 * EventHandlerList. EnableEnabledProperty relies on those handles: before Initialize runs, it only
 * logs a warning for each control. EnableEnabledProperty removes the ControlDesigner-owned
 * delegate from each control's enabled-event entry. SyncFromShadowProperties reads Enabled and
 * Visible through TypeDescriptor and writes them onto the real control properties, rereading
 * Visible from the stored XML content when the control is a DesignForm.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Windows.Forms.Layout;
using System.Xml;
using Torrovio.Core.Extensions;
using Torrovio.Design;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;
using Torrovio.Shared;
using RaltaRix.Design;

namespace Torrovio.WinForms.Design.Services
{
    [ServiceAttribute(typeof(IWinFormControlSpecialPropertiesService), 
        ServiceType.Helper,
        SupportedContainers.WinForm)]
    public class WinFormControlSpecialPropertiesService : IWinFormControlSpecialPropertiesService, IStartupInitialization
    {
        private readonly ILogger mLogger;
        private readonly IDesignComponentContentProvider mContentProvider;
        /// <summary>
        /// Reflected non-public Events property of Control; stays null until Initialize runs, or if
        /// the lookup finds nothing.
        /// </summary>
        private PropertyInfo? mControlEventsProperty;
        /// <summary>
        /// Value of the static s_enabledEvent field, used as the key when searching a control's
        /// EventHandlerList.
        /// </summary>
        private object? mControlEventEnabledKey;
        /// <summary>
        /// Non-public EventHandlerList.Find, invoked with the key to obtain the matching list
        /// entry.
        /// </summary>
        private MethodInfo? mEventHandlerListFindMethod;
        /// <summary>
        /// _handler field of the nested ListEntry type, read to get the combined delegate stored
        /// for an entry.
        /// </summary>
        private FieldInfo? mListEntryHandlerField;
        private bool mInitialized;

        public WinFormControlSpecialPropertiesService(ILogger logger, IDesignComponentContentProvider contentProvider)
        {
            mLogger = logger;
            mContentProvider = contentProvider;
        }

        #region Public Methods

        /// <summary>
        /// The flag is set before any work, so a second call returns at once, even if an earlier
        /// call threw partway through.
        /// </summary>
        public void Initialize()
        {
            if (mInitialized)
                return;

            mInitialized = true;

            // Attach type converter to the underlying Control class to support the extended shadow property special treatment.
            TypeDescriptor.AddAttributes(typeof(Control), new TypeConverterAttribute(typeof(WinFormControlSpecialPropertiesConverter)));
            TypeDescriptor.AddAttributes(typeof(Button), new TypeConverterAttribute(typeof(WinFormControlSpecialPropertiesConverter)));

            // Pre-cache for reflection calls from the EnabledProperty re-initialization code. 
            mControlEventsProperty = typeof(Control).GetProperty("Events", BindingFlags.NonPublic | BindingFlags.Instance);
            // GetValue(null) reads a static field; the null-conditional leaves the key null when
            // the field is absent, and RemoveControlDesignerEventHandler checks for that case.
            mControlEventEnabledKey = typeof(Control).GetField("s_enabledEvent", BindingFlags.NonPublic | BindingFlags.Static)?.GetValue(null);
            mEventHandlerListFindMethod = typeof(EventHandlerList).GetMethod("Find", BindingFlags.NonPublic | BindingFlags.Instance);
            // Each null-conditional step yields null if a member is missing, so later removal
            // attempts end in logged warnings rather than exceptions.
            mListEntryHandlerField = typeof(EventHandlerList).GetNestedType("ListEntry", BindingFlags.NonPublic)?.GetField("_handler", BindingFlags.NonPublic | BindingFlags.Instance);
        }

        /// <summary>
        /// Removes the handler for the Enabled property changed, that we don't need in our SmartUI Designer.
        /// </summary>
        /// <param name="control">Control for which need apply property.</param>
        public void EnableEnabledProperty(Control control)
        {
            // The null check sits outside the try block, so ArgumentNullException reaches the
            // caller instead of being logged.
            if (control == null)
                throw new ArgumentNullException(nameof(control));

            // Each recursive call catches its own failures. An error on one control therefore
            // skips only that control's descendants, and its siblings are still processed by the
            // parent's loop.
            try
            {
                RemoveControlDesignerEventHandler(control);

                if (control.HasChildren)
                {
                    // The parent's handler is removed before any child is visited.
                    foreach(Control childControl in control.Controls)
                        EnableEnabledProperty(childControl);
                }

            }
            catch(Exception ex)
            {
                mLogger.LogWarning<WinFormControlSpecialPropertiesService>(StudioLoggerConsts.DESIGNER, ex, $"Error occurred while processing special properties for control '{control.Name}'.");
            }
        }

        /// <summary>
        /// Sync visible and enabled property
        /// </summary>
        /// <param name="control">Control for which need apply property.</param>
        public void SyncFromShadowProperties(Control control)
        {
            if (control == null)
                throw new ArgumentNullException(nameof(control));

            try
            {
                // The parent's values are applied before its children are visited.
                CopyShadowProperties(control);

                if (control.HasChildren)
                {
                    foreach (Control childControl in control.Controls)
                        SyncFromShadowProperties(childControl);
                }
            }
            catch (Exception ex)
            {
                mLogger.LogWarning<WinFormControlSpecialPropertiesService>(StudioLoggerConsts.DESIGNER, ex, $"Error occurred while processing special properties for control '{control.Name}'.");
            }
        }

        /// <summary>
        /// Moves through the cached handles one step at a time: the Events list, the key, the entry
        /// returned by Find, then that entry's delegate. A null at any step logs a warning and
        /// returns without changing anything.
        /// </summary>
        [ExcludeFromCodeCoverage]
        private void RemoveControlDesignerEventHandler(Control control)
        {
            mLogger.LogDebug<WinFormControlSpecialPropertiesService>(StudioLoggerConsts.DESIGNER, $"Removing undesired EnabledChanged handler for control '{control.Name}'.");

            var eventHandlerList = mControlEventsProperty?.GetValue(control) as EventHandlerList;
            if (eventHandlerList == null)
            {
                mLogger.LogWarning<WinFormControlSpecialPropertiesService>(StudioLoggerConsts.DESIGNER, $"Failed to retrieve EventHandlerList for control '{control.Name}'.");
                return;
            }

            if (mControlEventEnabledKey == null)
            {
                mLogger.LogWarning<WinFormControlSpecialPropertiesService>(StudioLoggerConsts.DESIGNER, $"Failed to retrieve EventEnabled key for control '{control.Name}'.");
                return;
            }

            var listEntry = mEventHandlerListFindMethod?.Invoke(eventHandlerList, [mControlEventEnabledKey]);
            if (listEntry == null)
            {
                mLogger.LogWarning<WinFormControlSpecialPropertiesService>(StudioLoggerConsts.DESIGNER, $"Failed to retrieve ListEntry for existing EventEnabled key for control '{control.Name}'.");
                return;
            }

            // The stored value may combine several subscribers; a null or non-Delegate value ends
            // processing here.
            if (mListEntryHandlerField?.GetValue(listEntry) is not Delegate multicastDelegate)
            {
                mLogger.LogWarning<WinFormControlSpecialPropertiesService>(StudioLoggerConsts.DESIGNER, $"Failed to retrieve existing EnabledChanged delegates for control '{control.Name}'.");
                return;
            }

            // Only the first subscriber whose method is declared exactly on ControlDesigner is
            // chosen. For example, with subscribers [user handler, ControlDesigner handler], only
            // the second is removed. Methods declared on subclasses do not match, and any further
            // ControlDesigner subscribers stay attached.
            var designerHandler = multicastDelegate.GetInvocationList()
                .FirstOrDefault(handler => handler.Method.DeclaringType == typeof(ControlDesigner));

            if (designerHandler == null)
            {
                mLogger.LogWarning<WinFormControlSpecialPropertiesService>(StudioLoggerConsts.DESIGNER, $"Undesired EnabledChanged delegate doesn't exist for control '{control.Name}'.");
                return;
            }

            // RemoveHandler takes that one delegate out of the combined delegate stored under the
            // same key.
            eventHandlerList.RemoveHandler(mControlEventEnabledKey, designerHandler);

            mLogger.LogDebug<WinFormControlSpecialPropertiesService>(StudioLoggerConsts.DESIGNER, $"Successfully removed undesired EnabledChanged delegate for control '{control.Name}'.");
        }

        /// <summary>
        /// The descriptor returned by TypeDescriptor can report a different value from the direct
        /// property. Its value is therefore read and then assigned through Control.Enabled or
        /// Control.Visible, making the live control match.
        /// </summary>
        [ExcludeFromCodeCoverage]
        private void CopyShadowProperties(Control control)
        {
            mLogger.LogDebug<WinFormControlSpecialPropertiesService>(StudioLoggerConsts.DESIGNER, $"Copying shadow properties for control '{control.Name}'.");

            // The two flags let the loop stop once both names have been handled; if either name is
            // absent, the loop runs through every descriptor.
            var enabledCopied = false;
            var visibleCopied = false;
            foreach (PropertyDescriptor property in TypeDescriptor.GetProperties(control))
            {
                switch (property.Name)
                {
                    case "Enabled":
                        enabledCopied = true;
                        // Unboxing a null value to bool throws; SyncFromShadowProperties catches
                        // the exception, and the control's children are then skipped.
                        bool enabled = (bool)property.GetValue(control)!;
                        control.Enabled = enabled;
                        break;
                    case "Visible":
                        visibleCopied = true;
                        // For a DesignForm, the saved value replaces the descriptor value, and
                        // both the descriptor and the control receive it. For example, a stored
                        // Value="False" hides the form at both levels.
                        if (control is DesignForm form)
                        {
                            bool initialVisible = ReloadFormVisibleFromFile(form);
                            property.SetValue(control, initialVisible);
                            control.Visible = initialVisible;
                        }
                        else
                        {
                            bool visible = (bool)property.GetValue(control)!;
                            control.Visible = visible;
                        }
                        break;
                }
                // Checked after every descriptor, so no further properties are enumerated once
                // both values have been copied.
                if (enabledCopied && visibleCopied)
                    return;
            }
        }

        /// <summary>
        /// Returns true whenever the content is unavailable, the expected elements are not found,
        /// or the attribute does not parse as a bool.
        /// </summary>
        protected internal bool ReloadFormVisibleFromFile(DesignForm form)
        {
            mLogger.LogDebug<WinFormControlSpecialPropertiesService>(StudioLoggerConsts.DESIGNER, $"Reloading Visible value from XML file for Form '{form.Name}'.");

            // The form's unique id, converted to a string, is the lookup key into the content
            // provider.
            var uniqueId = ExtendedProperty.GetUniqueId(form).ToString();
            if (!mContentProvider.TryGetContent(uniqueId, out var content))
            {
                mLogger.LogWarning<WinFormControlSpecialPropertiesService>(StudioLoggerConsts.DESIGNER, $"Unable to load design component Id: {uniqueId}.");
                return true;
            }

            using var reader = XmlReader.Create(new StringReader(content));
            if (reader.ReadToElement("RaltaRix.Design.DesignForm"))
            {
                // Visible must be a direct child of the DesignForm element. If the form element is
                // at depth 1, Visible must be at depth 2. ReadToDescendant stops at the first
                // Visible in document order, so if a deeper, nested one comes first, the default
                // true is used.
                var designWindowDepth = reader.Depth + 1;
                if (reader.ReadToDescendant("Visible") && reader.Depth == designWindowDepth)
                {
                    var attributeValue = reader.GetAttribute("Value");
                    // bool.TryParse accepts "True" or "false" in any letter case; any other text
                    // falls through to the default.
                    if (bool.TryParse(attributeValue, out var visible))
                    {
                        mLogger.LogDebug<WinFormControlSpecialPropertiesService>(StudioLoggerConsts.DESIGNER, $"Successfully parsed Visible value '{visible}' for Form '{form.Name}'.");
                        return visible;
                    }
                }
            }

            mLogger.LogDebug<WinFormControlSpecialPropertiesService>(StudioLoggerConsts.DESIGNER, $"Use default Visible value 'true' for Form '{form.Name}'.");
            return true;
        }

        #endregion
    }
}
