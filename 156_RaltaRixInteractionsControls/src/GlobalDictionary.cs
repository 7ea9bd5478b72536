/*
 * Exposes values held by the global dictionary service as dynamic properties, reading and writing
 * them through the service. Each value change the service reports is passed on as the matching
 * property's Changed event, using a small trigger object per event name. Triggers are made in bulk
 * by UpdateEventTriggers or one at a time on demand by GetInitialServicingEvent. The service is
 * only obtained during runtime deserialization, so property access depends on
 * OnDeserializationComplete having run outside design and build mode.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using RaltaRix.DynamicMembers;
using RaltaRix.Design;
using RaltaRix.TypeManagement;

namespace RaltaRix.Interactions.Controls
{
    [ToolboxBitmap(typeof(GlobalDictionary), "GlobalDictionary.bmp")]
    [RaltaRix.Design.Scope(RaltaRix.Design.ConnectableScope.Global, true)]
    public class GlobalDictionary : BaseInteractionDictionary
    {
        #region CONSTANTS
        private const string GLOBALS_PROPERTY_XPATH = @"/Interaction/Globals/Value";
        #endregion

        #region MEMBERS
        // Collection of all the event triggers, indexed by name.
        private readonly Dictionary<string, GlobalDictionaryEventTrigger> mTriggerFromPropertyName = new Dictionary<string, GlobalDictionaryEventTrigger>();
        private IGlobalDictionaryService mGlobalDictionaryService;
        #endregion

        /// <summary>
        /// Event trigger that handles a GlobalDictionary.ValueChange event.
        /// We use this event trigger as a "Changed" event trigger for any of the dynamic property created
        /// by the GlobalDictionary instance.
        /// </summary>
        private class GlobalDictionaryEventTrigger
        {
            /// <summary>
            /// The GlobalDictionary that created the trigger, passed as sender, so handlers see the
            /// dictionary rather than the trigger.
            /// </summary>
            private readonly object mSender;

            public event PropertyChangedEventHandler Fired;

            /// <summary>
            /// Creates a new GlobalDictionaryEventTrigger based on the sender of the event.
            /// </summary>
            /// <param name="sender"></param>
            public GlobalDictionaryEventTrigger(object sender)
            {
                mSender = sender;
            }

            /// <summary>
            /// Fires (essentially re-triggers) the opaque GlobalDictionary.ValueChange event as the "Changed"
            /// event on any of the dynamic properties.
            /// </summary>
            /// <param name="e"></param>
            public void Fire(PropertyChangedEventArgs e)
            {
                // Does nothing when no handler is attached.
                Fired?.Invoke(mSender, e);
            }
        }

        #region PROPERTIES

        /// <summary>
        /// XPath of the global values.
        /// </summary>
        protected override string PropertiesXPath
        {
            get { return GLOBALS_PROPERTY_XPATH; }
        }

        /// <summary>
        /// Gets and sets values.
        /// </summary>
        /// <param name="propertyName">Name.</param>
        /// <returns>Value accordingly.</returns>
        protected override object GetPropertyValue(string propertyName)
        {
            // Depends on mGlobalDictionaryService, which is set only by OnDeserializationComplete
            // at runtime.
            return mGlobalDictionaryService.GetValue<object>(propertyName);
        }

        protected override void SetPropertyValue(string propertyName, object newValue)
        {
            mGlobalDictionaryService.SetValue(propertyName, newValue);
        }
        #endregion

        protected override void UpdateEventTriggers(IEnumerable<DynamicEventInfo> events)
        {
            // Existing triggers and their subscribers are dropped, and one fresh trigger is
            // created for each event name; Dictionary.Add throws if two events share a name.
            mTriggerFromPropertyName.Clear();

            foreach (var dynamicEvent in events)
            {
                mTriggerFromPropertyName.Add(dynamicEvent.Name, new GlobalDictionaryEventTrigger(this));
            }
        }

        private void OnValueChanged(object sender, DictionaryValueChangedArgs e)
        {
            // The changed property's name is mapped to its Changed event name, which is the key
            // the triggers are stored under.
            var eventName = GetChangedEventName(e.PropertyName);

            if (!mTriggerFromPropertyName.TryGetValue(eventName, out var eventTrigger))
            {
                // Changes to properties with no registered trigger are traced and otherwise
                // ignored.
                RaltaRix.Diagnostics.Diagnostic.TraceWarning(RaltaRix.Diagnostics.TraceCategory.INTERACTION_HOST, "GlobalDictionary failed to find Changed event for property: " + e.PropertyName);
                return;
            }

            eventTrigger.Fire(new PropertyChangedEventArgs(e.OldValue, e.NewValue));
        }

        #region 'ISupportInitialize' METHODS

        /// <summary>
        /// Signals the object that deserialization is complete.
        /// </summary>
        [MemberVisibility(RaltaRix.TypeManagement.MemberVisibilityLevel.Advanced)]
        public override void OnDeserializationComplete(object sender)
        {
            if (this.Site == null)
            {
                throw new ApplicationException("OnDeserializationCompleted called when GlobalDictionary is not sited.");
            }

            #region DESIGN MODE CHECK
            // In design or build mode no service is fetched and no subscription is made, so
            // property access through the service is only available at runtime.
            if (this.Site.DesignMode || ComponentSite.InBuildMode(this))
            {
                return; // Don't deserialize any dynamically defined "members" while in design mode.
            }
            #endregion

            // Get access to our service.
            mGlobalDictionaryService = this.Site.GetService(typeof(IGlobalDictionaryService)) as IGlobalDictionaryService;

            if (mGlobalDictionaryService == null)
            {
                throw new RaltaRix.ServiceNotAvailableException(typeof(IGlobalDictionaryService));
            }

            // Subscribe to the service's ValueChanged event.
            mGlobalDictionaryService.ValueChanged += OnValueChanged;

            // The base step runs only after the service is assigned and subscribed, so value
            // access and change notifications work from that point on.
            base.OnDeserializationComplete(sender);
        }
        #endregion

        #region IEventable Members

        public override void GetInitialServicingEvent(string name, out object instance, out EventInfo eventInfo, string source)
        {
            // Creates the trigger lazily when the event is asked for before UpdateEventTriggers
            // has registered it, so both paths share one trigger per name.
            if (!mTriggerFromPropertyName.TryGetValue(name, out var eventTrigger))
            {
                eventTrigger = new GlobalDictionaryEventTrigger(this);
                mTriggerFromPropertyName.Add(name, eventTrigger);
            }

            instance = eventTrigger;
            // The caller gets the trigger instance and the reflected Fired event, so it can
            // subscribe to that instance.
            eventInfo = typeof(GlobalDictionaryEventTrigger).GetEvent(nameof(GlobalDictionaryEventTrigger.Fired));
        }
        #endregion
    }
}
