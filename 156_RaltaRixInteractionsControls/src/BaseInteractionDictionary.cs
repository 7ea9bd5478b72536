/*
 * Builds a singleton dictionary of context properties from the interaction configuration XML,
 * pairing each property with an On…Changed event, and leaves value storage and event wiring to
 * derived classes. Both RefreshConfiguration overloads act only when the component is sited, no
 * build is running and it is in design mode. The parameterless one reads the text through
 * InteractionHelper, and the other parses it in InitializeDynamicMembers with the derived
 * PropertiesXPath. OnInitializationComplete and OnDeserializationComplete lead into that refresh.
 * OnInitialCreate first writes a default configuration file from an embedded resource when none
 * exists yet.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Xml;
using RaltaRix;
using RaltaRix.Design;
using RaltaRix.Diagnostics;
using RaltaRix.DynamicMembers;
using RaltaRix.Reflection;
using RaltaRix.Serialization;
using RaltaRix.TypeManagement;
using RaltaRix.Utils;
using RaltaRix.Utils.Extensions;
using Torrovio.RaltaRix.Services;

namespace RaltaRix.Interactions.Controls
{
   /// <summary>
   /// Base component for InteractionDictionary 
   /// </summary>
   [Designer("Torrovio.Interactions.Controls.Design.InteractionManagerDesigner, Torrovio.Interactions.Controls.Design")]
   [Scope(ConnectableScope.Local)]
   [Singleton(true)]
   [ToolboxItemFilter("RaltaRix.Automation.Automator", ToolboxItemFilterType.Require)]
   public abstract class BaseInteractionDictionary : System.ComponentModel.Component, IInteractionDictionary, IDynamicMemberProvider, IDynamicPropertyHandler, IDynamicEventHandler, IPostInitialization, IInteractionConfigConsumer, INotifyToolCreate, IPostDeserialization
   {
      #region Private members

      /// <summary>
      /// Set at the start of every InitializeDynamicMembers call, before the text is checked. An
      /// empty or unparsable configuration therefore still counts as initialized, and
      /// OnInitializationComplete will not retry.
      /// </summary>
      private bool mDynamicMembersInitialized = false;
      /// <summary>
      /// Created by both constructors; emptied and set to null by Dispose.
      /// </summary>
      private DynamicMemberCollection mDynamicMembers = null;

      // common Xml node attributes
      private const string NAME_ATTRIB = "Name";
      /// <summary>
      /// Attribute names read from each property element; lookups by name are case-sensitive.
      /// </summary>
      private const string TYPE_ATTRIB = "Type";

      /// <summary>
      /// Interaction dictionary 'Interaction.xml' resource name
      /// </summary>
      private const string INTERACTION_XML_RESOURCE_LOCATION = "RaltaRix.Interactions.Controls.Interaction.xml";

      #endregion

      #region protected members

      /// <summary>
      /// Gets the properties XPath.
      /// </summary>
      /// <value>The properties XPath.</value>
      protected abstract string PropertiesXPath { get; }
      #endregion

      #region Constructors

      /// <summary>
      /// Initializes a new instance of the <see cref="BaseInteractionDictionary"/> class.
      /// </summary>
      protected BaseInteractionDictionary()
      {
         this.mDynamicMembers = new DynamicMemberCollection(this);
      }

      /// <summary>
      /// Initializes a new instance of the <see cref="BaseInteractionDictionary"/> class.
      /// </summary>
      /// <param name="container">Container.</param>
      /// <exception cref="ArgumentNullException">Thrown when <paramref name="container"/> is null.</exception>
      protected BaseInteractionDictionary(IContainer container)
      {
         if (container == null)
         {
            throw new ArgumentNullException("container");
         }

         container.Add(this);
         this.mDynamicMembers = new DynamicMemberCollection(this);
      }

      #endregion

      #region Initializers

      /// <summary>
      /// Releases unmanaged and - optionally - managed resources
      /// </summary>
      /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
      protected override void Dispose(bool disposing)
      {
         // Explicit disposal empties and releases the member collection, after which
         // DynamicMembers returns null.
         if (disposing)
         {
            if (this.mDynamicMembers != null)
            {
               this.mDynamicMembers.Clear();
               this.mDynamicMembers = null;
            }
         }
         base.Dispose(disposing);
      }

      /// <summary>
      /// Refreshes the configuration.
      /// </summary>
      protected void RefreshConfiguration()
      {
         // A missing site, a running build or runtime mode all return without reading the
         // configuration.
         if (this.Site == null)
         {
            return;
         }

         if (RaltaRix.Design.ComponentSite.InBuildMode(this) == true)
         {
            return;
         }

         if (this.Site.DesignMode == false)
         {
            return;
         }

         string configXml = InteractionHelper.GetConfigurationText(this);

         this.RefreshConfiguration(configXml);
      }

      /// <summary>
      /// Refreshes the configuration.
      /// </summary>
      /// <param name="configXml">The config XML.</param>
      [MemberVisibility(MemberVisibilityLevel.None)]
      public void RefreshConfiguration(string configXml)
      {
         // The same guards are repeated because this overload is public and can be called directly
         // with text.
         if (this.Site == null)
         {
            return;
         }

         if (RaltaRix.Design.ComponentSite.InBuildMode(this) == true)
         {
            return;
         }

         if (this.Site.DesignMode == false)
         {
            return;
         }

         this.InitializeDynamicMembers(configXml);
      }
      #endregion

      #region required IDynamicProperty Members

      /// <summary>
      /// Sets the property value.
      /// </summary>
      /// <param name="propertyName">Name of the property.</param>
      /// <param name="newValue">The new value.</param>
      /// <param name="source">The source.</param>
      [MemberVisibility(MemberVisibilityLevel.None)]
      public virtual void SetPropertyValue(string propertyName, object newValue, string source)
      {
         // The source argument is dropped; derived classes implement only the two-argument
         // overloads.
         this.SetPropertyValue(propertyName, newValue);
      }
      /// <summary>
      /// Gets the property value.
      /// </summary>
      /// <param name="propertyName">Name of the property.</param>
      /// <param name="source">The source.</param>
      /// <returns>The context member value</returns>
      [MemberVisibility(MemberVisibilityLevel.None)]
      public virtual object GetPropertyValue(string propertyName, string source)
      {
         return this.GetPropertyValue(propertyName);
      }

      #endregion

      #region dynamic members
      /// <summary>
      /// Gets the property value.
      /// </summary>
      /// <param name="propertyName">Name of the property.</param>
      /// <returns></returns>
      protected abstract object GetPropertyValue(string propertyName);

      /// <summary>
      /// Sets the property value.
      /// </summary>
      /// <param name="propertyName">Name of the property.</param>
      /// <param name="newValue">The new value.</param>
      protected abstract void SetPropertyValue(string propertyName, object newValue);

      /// <summary>
      /// Updates the event triggers.
      /// </summary>
      /// <param name="events">The events.</param>
      protected abstract void UpdateEventTriggers(IEnumerable<DynamicEventInfo> events);

      /// <summary>
      /// Gets the initial servicing event.
      /// </summary>
      /// <param name="name">The name.</param>
      /// <param name="instance">The instance.</param>
      /// <param name="eventInfo">The event info.</param>
      /// <param name="source">The source.</param>
      [MemberVisibility(MemberVisibilityLevel.None)]
      public abstract void GetInitialServicingEvent(string name, out object instance, out System.Reflection.EventInfo eventInfo, string source);

      #endregion

      #region IDynamicMemberProvider Members

      /// <summary>
      /// Gets the context properties.
      /// </summary>
      /// <value></value>
      [MemberVisibility(MemberVisibilityLevel.None)]
      [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
      [Browsable(false)]
      public DynamicMemberCollection DynamicMembers
      {
         // Serialized by content so the designer persists the members; null after Dispose.
         get { return this.mDynamicMembers; }
      }
      #endregion

      #region required by RaltaRix

      /// <summary>
      /// Builds the dynamic context member list.
      /// </summary>
      private void InitializeDynamicMembers(string configXml)
      {
         this.mDynamicMembersInitialized = true;

         // Empty text returns without touching the existing members.
         if (string.IsNullOrEmpty(configXml))
         {
            return;
         }

         XmlDocument doc = new XmlDocument();

         // Any parse exception is traced and published, and the existing members are kept.
         try
         {
            doc.LoadXml(configXml);
         }
         catch (Exception ex)
         {
            Diagnostic.TraceError(TraceCategory.INTERACTION_HOST, "Error loading Interaction xml.");
            Diagnostic.PublishException(ex);
            return;
         }

         // Derived classes choose which elements count as context properties through
         // PropertiesXPath.
         XmlNodeList nodes = doc.SelectNodes(this.PropertiesXPath);

         if (nodes == null)
         {
            Diagnostic.TraceWarning(TraceCategory.INTERACTION_HOST, this, "No context properties defined.");
            return;
         }

         // Both lists are sized to the number of matched elements; skipped elements simply leave
         // them shorter.
         List<DynamicPropertyInfo> properties = new List<DynamicPropertyInfo>(nodes.Count);
         List<DynamicEventInfo> events = new List<DynamicEventInfo>(nodes.Count);

         // Clones still register properties and events but do not pass the events to
         // UpdateEventTriggers.
         bool isClone = HierarchyHelper.IsClone(this);

         // read the 'Variable's'
         foreach (XmlNode member in nodes)
         {
            // Nodes without attributes are traced as errors, while elements without a Name only
            // produce a warning; both are skipped.
            if (member.Attributes == null)
            {
               Diagnostic.TraceError(TraceCategory.INTERACTION_HOST, this, "No xml attributes for: " + member.OuterXml);
               continue;
            }

            // The Name Attribute	
            string name = string.Empty;
            if (member.Attributes[NAME_ATTRIB] != null)
            {
               name = member.Attributes[NAME_ATTRIB].Value;
            }

            if (string.IsNullOrEmpty(name))
            {
               Diagnostic.TraceWarning(TraceCategory.INTERACTION_HOST, "Context property in interaction config file is defined with an empty name.");
               continue;
            }

            //
            // The Type Attribute.
            //
            // note:  In order to keep backward compatibility with some customers that have references on
            // bindings that don't have a type attribute.
            //
            Type type = null;
            // The Type attribute is optional, and without it the property is registered with a
            // null type. A type name that fails with ApplicationException skips the whole element,
            // so no event is created for it either.
            if (member.Attributes[TYPE_ATTRIB] != null)
            {
               string typeName = string.Empty;

               try
               {
                  typeName = member.Attributes[TYPE_ATTRIB].Value;
                  type = InteractionParser.GetTypeFromString(typeName);
               }
               catch (ApplicationException ex)
               {
                  Diagnostic.TraceError(TraceCategory.INTERACTION_HOST, string.Format("Error getting property type for Context Property: '{0}' TypeName: '{1}'", name, typeName));
                  Diagnostic.PublishException(ex);
                  continue;
               }
            }

            // For a property named CustomerId the paired event is OnCustomerIdChanged.
            string eventName = BaseInteractionDictionary.GetChangedEventName(name);

            DynamicPropertyInfo info = new DynamicPropertyInfo(name, type, true, true, false, MemberVisibilityLevel.DefaultOn);
            properties.Add(info);

            // Every registered property gets exactly one event, whose delegate type comes from
            // EventHandlerType.
            DynamicEventInfo eventInfo = new DynamicEventInfo(eventName, this.EventHandlerType, MemberVisibilityLevel.DefaultOn);
            events.Add(eventInfo);
         }

         // Triggers reach the derived class before the collection is updated, and only for
         // non-clones.
         if (isClone == false)
         {
            this.UpdateEventTriggers(events);
         }

         // Properties and events are both replaced with the results of this pass.
         this.mDynamicMembers.UpdateProperties(properties);
         this.mDynamicMembers.UpdateEvents(events);
      }

      /// <summary>
      /// Gets the "Type" of the 'EventHandler' to which the 'VariableChanged' events are bound
      /// </summary>
      /// <value>The type of the event handler.</value>
      protected virtual Type EventHandlerType
      {
         // Derived classes can override this to bind the Changed events to a different delegate
         // type.
         get { return typeof(PropertyChangedEventHandler); }
      }

      /// <summary>
      /// Gets the changed event name.
      /// </summary>
      /// <param name="propertyName">Name of the property.</param>
      /// <returns>Returns the name of the associated 'PropertyChanged' event</returns>
      protected static string GetChangedEventName(string propertyName)
      {
         return "On" + propertyName + "Changed";
      }

      /// <summary>
      /// Required for deserialization
      /// </summary>
      /// <param name="sender">sender object</param>
      [MemberVisibility(MemberVisibilityLevel.None)]
      public virtual void OnDeserializationComplete(object sender)
      {
         // Requires a site, and returns early in design or build mode before refreshing.
         if (this.Site == null)
         {
            throw new ApplicationException("OnDeserializationCompleted called when InteractionManager is not sited.");
         }

         if (this.Site.DesignMode == true || RaltaRix.Design.ComponentSite.InBuildMode(this) == true)
         {
            return;
         }

         this.RefreshConfiguration();
      }

      /// <summary>
      /// Handles the InitializationComplete notification.
      /// </summary>
      /// <param name="sender">The object in the BeginInit/EndInit block that has completed initialization.</param>
      [MemberVisibility(MemberVisibilityLevel.None)]
      public virtual void OnInitializationComplete(object sender)
      {
         // Skipped once InitializeDynamicMembers has run, whatever its outcome.
         if (this.mDynamicMembersInitialized == true)
         {
            return;
         }

         //
         // if the watcher doesn't call the initializer,
         // then call it here
         //
         if (this.Site == null)
         {
            throw new ApplicationException("InteractionManager not sited.");
         }

         // When the service exists, BeginUpdate and EndUpdate bracket the refresh, and the finally
         // block guarantees EndUpdate even if the refresh throws.
         IMemberChangeService memberChangeService = this.Site.GetService(typeof(IMemberChangeService)) as IMemberChangeService;
         if (memberChangeService != null)
         {
            memberChangeService.BeginUpdate();
         }

         try
         {
            this.RefreshConfiguration();
         }
         finally
         {
            if (memberChangeService != null)
            {
               memberChangeService.EndUpdate();
            }
         }
      }

      #endregion

      #region required by INotifyToolCreate

      /// <summary>
      /// <para>Called directly after the component has been created from the toolbox.</para>
      /// </summary>
      public void OnInitialCreate()
      {
         if (this.Site == null)
         {
            throw new ApplicationException("OnInitialCreate called when InteractionManager is not sited.");
         }

         // If a configuration already exists, the method returns without writing, refreshing or
         // setting InteractionFileCreated.
         IInteractionManagerService service = this.Site.GetService<Torrovio.RaltaRix.Services.IInteractionManagerService>(true);

         if (service.InteractionConfigurationExists() == true)
         {
            return;
         }

         // The default file is saved first, and the configuration is refreshed afterwards.
         string interactionFile = service.GetInteractionConfigurationFile();

         // load the Interaction.xml default text
         this.SaveDefaultInteractionXml(interactionFile);

         this.RefreshConfiguration();
         // Set even when saving failed, because SaveDefaultInteractionXml traces errors instead of
         // throwing.
         this.InteractionFileCreated = true;
      }

      private void SaveDefaultInteractionXml(string interactionFile)
      {
         try
         {
            // Copies the embedded resource byte for byte, and FileMode.Create overwrites any
            // existing file at that path. A missing resource is only traced, and any exception is
            // traced and published instead of thrown.
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(INTERACTION_XML_RESOURCE_LOCATION))
            {
               if (stream != null)
               {
                  using (var fileStream = new FileStream(interactionFile, FileMode.Create, FileAccess.Write))
                  {
                     stream.CopyTo(fileStream);
                  }
               }
               else
               {
                  Diagnostic.TraceError(TraceCategory.INTERACTION_HOST, "Unable to get default Interaction xml.");
               }
            }
         }
         catch (Exception ex)
         {
            Diagnostic.TraceError(TraceCategory.INTERACTION_HOST, "Error saving default interaction xml.");
            Diagnostic.PublishException(ex);
         }
      }

      /// <summary>
      /// Gets a value indicating whether the interaction configuration file was created.
      /// </summary>
      /// <value><c>true</c> if [interaction file was created]; otherwise, <c>false</c>.</value>
      [Browsable(false)]
      [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      [MemberVisibility(MemberVisibilityLevel.None)]
      public bool InteractionFileCreated { get; private set; }
      #endregion
   }
}
