/*
 * Builds the design-time dynamic properties and methods of an interaction activity from the
 * interaction configuration XML, and routes runtime dynamic method calls to derived classes.
 * InitializeDynamicMembers finds the Activity element whose Name matches ActivityName. It turns
 * each Value child into a dynamic property and each List child into an Add…Item method, then
 * appends the derived class's start methods. Configuration refreshes run only when the component
 * is sited in design mode and no build is running. At runtime OnDeserializationComplete obtains
 * the interaction host, whose ActiveKey the public InvokeMethod uses when the caller supplies no
 * interactionKey. That InvokeMethod validates the arguments, then either hands list items to
 * AddListParamValues or calls the protected InvokeMethod and copies out values back to the caller.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Xml;

using RaltaRix;
using RaltaRix.Design;
using RaltaRix.Diagnostics;
using RaltaRix.DynamicMembers;
using RaltaRix.Reflection;
using RaltaRix.ComponentModel;
using RaltaRix.Serialization;
using RaltaRix.TypeManagement;
using RaltaRix.Interactions;

namespace RaltaRix.Interactions.Controls
{
   /// <summary>
   /// <para>Base control for interactions</para>
   /// </summary>
   [Designer("Torrovio.Interactions.Controls.Design.InteractionComponentDesigner, Torrovio.Interactions.Controls.Design")]
   [Scope(ConnectableScope.Local)]
   public abstract class BaseActivity : Component, IDynamicMemberProvider, IDynamicPropertyHandler, IDynamicMethodHandler, IPostDeserialization, IPostInitialization, IInteractionConfigConsumer
   {
      /// <summary>
      /// Default name used to match an Activity element's Name attribute until the designer sets
      /// ActivityName; the match is exact and case-sensitive.
      /// </summary>
      private string mActivityName = "None";
      /// <summary>
      /// Read and written only through the ActivityType property; InitializeDynamicMembers does not
      /// consult it.
      /// </summary>
      private string mActivityType = "Standard";
      /// <summary>
      /// Set only after the configuration XML parses successfully. OnInitializationComplete skips
      /// its own refresh when this is true, so a missing or malformed configuration leaves it false
      /// and lets a later initialization try again.
      /// </summary>
      private bool mDynamicMembersInitialized = false;

      #region Protected members

      /// <summary>
      /// Created in InitializeComponent by both constructors, then emptied and set to null by
      /// Dispose, after which DynamicMembers returns null.
      /// </summary>
      protected DynamicMemberCollection mDynamicMembers = null;

      /// <summary>
      /// Assigned only by OnDeserializationComplete outside design and build mode. InvokeMethod
      /// reads its ActiveKey when no interactionKey argument is given, so such a call needs the
      /// host to have been obtained first.
      /// </summary>
      protected IInteractionHost mInteractionHost = null;

      /// <summary>
      /// Becomes true in OnInitializationComplete; until then, setting ActivityName stores the
      /// value without re-reading the configuration.
      /// </summary>
      protected bool mInitializationComplete = false;

      #endregion

      #region Private members

      /// <summary>
      /// Names read from the configuration XML. Attribute lookups by name are case-sensitive, while
      /// the Value element name is compared ignoring case.
      /// </summary>
      private const string TYPE_ATTRIB = "Type";
      private const string NAME_ATTRIB = "Name";
      private const string VALUE_NODE = "Value";

      #endregion

      /// <summary>
      /// Initializes a new instance of the <see cref="BaseActivity"/> class.
      /// </summary>
      public BaseActivity()
      {
         //
         // Required for Windows.Forms Class Composition Designer support
         //
         this.InitializeComponent();
      }

      /// <summary>
      /// Initializes a new instance of the <see cref="BaseActivity"/> class.
      /// </summary>
      /// <param name="container">Container.</param>
      /// <exception cref="ArgumentNullException">Thrown when <paramref name="container"/> is null.</exception>
      public BaseActivity(System.ComponentModel.IContainer container)
      {
         // Checked before Add so that a null container raises ArgumentNullException instead of
         // failing inside the call.
         if (container == null)
         {
            throw new ArgumentNullException("container");
         }

         //
         // Required for Windows.Forms Class Composition Designer support
         //
         container.Add((IComponent)this);
         this.InitializeComponent();
      }

      /// <summary>
      /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
      /// </summary>
      /// <param name="disposing"><see langword="true" /> to release both managed and unmanaged resources; <see langword="false" /> to release only unmanaged resources.</param>
      protected override void Dispose(bool disposing)
      {
         // The member collection is emptied and released only on explicit disposal; the finalizer
         // path leaves it alone.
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

      #region mandatory IInteractionConfigurationConsumer members

      /// <summary>
      /// Refreshes the configuration.
      /// </summary>
      /// <param name="configXml">The configuration XML.</param>
      [MemberVisibility(MemberVisibilityLevel.None)]
      public void RefreshConfiguration(string configXml)
      {
         // Nothing is rebuilt while a build is running or outside design mode, so dynamic members
         // change only in the designer.
         if (RaltaRix.Design.ComponentSite.InBuildMode(this) == true)
         {
            return;
         }

         if (this.Site.DesignMode == false)
         {
            return;
         }

         // Rebuilds properties and methods from the configuration text that InteractionHelper
         // currently returns.
         this.InitializeDynamicMembers();
      }
      #endregion

      #region methods that must be overridden in a derived class

      /// <summary>
      /// Gets the start methods to create dynamic method information
      /// Must be implemented by a derived class
      /// </summary>
      /// <returns>list of dynamic method info</returns>
      protected abstract IEnumerable<DynamicMethodInfo> GetStartMethods();

      /// <summary>
      /// Invokes the method with the parameters.
      /// </summary>
      /// <param name="interactionKey">The interactionKey.</param>
      /// <param name="methodName">Name of the method.</param>
      /// <param name="valueFromParamName">The parameters with name and value.</param>
      /// <param name="maxExecutionTime">The max execution time.</param>
      /// <returns>Out paramter value.</returns>
      protected abstract object InvokeMethod(object interactionKey, string methodName, Dictionary<string,object> valueFromParamName, int maxExecutionTime);

      /// <summary>
      /// Adds the list of parameters to the values lists for each list param
      /// </summary>
      /// <param name="listParamName">operation that needs to append to the list parameter</param>
      /// <param name="valueFromParamName">map of param names and their paramvalues</param>
      protected abstract void AddListParamValues(string listParamName, Dictionary<string, object> valueFromParamName);


      /// <summary>
      /// Derived classes decide how dynamic property values are stored and returned.
      /// </summary>
      [MemberVisibility(MemberVisibilityLevel.None)]
      public abstract object GetPropertyValue(string propertyName, string source);

      [MemberVisibility(MemberVisibilityLevel.None)]
      public abstract void SetPropertyValue(string propertyName, object newValue, string source);

      #endregion

      /// <summary>
      /// Gets a value indicating whether [uses interaction XML].
      /// </summary>
      /// <value><c>true</c> if [uses interaction XML]; otherwise, <c>false</c>.</value>
      [MemberVisibility(MemberVisibilityLevel.None)]
      [Browsable(false)]
      public virtual bool UsesInteractionXml { get { return true; } }

      #region Design time properties

      /// <summary>
      /// Setting the name re-reads the configuration only after initialization has completed and
      /// only when the component is sited in design mode. The designer then sees the members of the
      /// newly matched Activity element. During deserialization the value is only stored.
      /// </summary>
      [TypeConverter(typeof(ActivityConverter))]
      public virtual string ActivityName
      {
         get
         {
            return mActivityName;
         }
         set
         {
            this.mActivityName = value;

            if (this.mInitializationComplete && this.Site != null && this.Site.DesignMode)
            {
               this.RefreshConfiguration();
            }
         }
      }

      /// <summary>
      /// Matching of configuration elements relies on ActivityName alone; this value is kept for
      /// derived classes.
      /// </summary>
      [MemberVisibility(MemberVisibilityLevel.None)]
      protected virtual string ActivityType
      {
         get
         {
            return mActivityType;
         }
         set
         {
            this.mActivityType = value;
         }
      }

      #endregion


      #region IDynamicMemberProvider Members

      /// <summary>
      /// Serialized by content, so the designer persists the dynamic members themselves; null after
      /// Dispose.
      /// </summary>
      [MemberVisibility(MemberVisibilityLevel.None)]
      [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
      [Browsable(false)]
      public DynamicMemberCollection DynamicMembers
      {
         get { return this.mDynamicMembers; }
      }
      #endregion

      #region methods required by RaltaRix architecture

      /// <summary>
      /// Gets the activity node alias.
      /// </summary>
      [MemberVisibility(MemberVisibilityLevel.None)]
      public virtual string GetActivityAlias()
      {
         // Together with GetActivitiesAlias, supplies the element names for the XPath
         // //Activities/Activity; derived classes can override both to read differently named
         // elements.
         return "Activity";
      }

      /// <summary>
      /// Gets the activities node alias.
      /// </summary>
      [MemberVisibility(MemberVisibilityLevel.None)]
      public virtual string GetActivitiesAlias()
      {
         return "Activities";
      }

      /// <summary>
      /// Refreshes the dynamic configuration.
      /// </summary>
      protected void RefreshConfiguration()
      {
         // Same guards as the public overload; here the text is read from InteractionHelper and
         // passed on.
         if (RaltaRix.Design.ComponentSite.InBuildMode(this) == true)
         {
            return;
         }

         if (this.Site.DesignMode == false)
         {
            return;
         }

         string configXml = RaltaRix.Interactions.Controls.InteractionHelper.GetConfigurationText(this);
         this.RefreshConfiguration(configXml);
      }

      /// <summary>
      /// Initializes the component.
      /// </summary>
      protected void InitializeComponent()
      {
         this.mDynamicMembers = new DynamicMemberCollection(this);
      }

      /// <summary>
      /// Refreshes the interaction properties at design time.
      /// </summary>
      protected virtual void InitializeDynamicMembers()
      {
         // Empty or missing configuration leaves the existing dynamic members untouched and the
         // initialized flag unchanged.
         string configXml = RaltaRix.Interactions.Controls.InteractionHelper.GetConfigurationText(this);

         if (string.IsNullOrEmpty(configXml))
         {
            return;
         }

         XmlDocument doc = new XmlDocument();

         // Malformed XML is traced and published, and likewise leaves the members as they were.
         try
         {
            doc.LoadXml(configXml);
         }
         catch (XmlException ex)
         {
            Diagnostic.TraceError(TraceCategory.INTERACTION_HOST, "Error loading Interaction xml.");
            Diagnostic.PublishException(ex);
            return;
         }

         // Marked initialized as soon as the XML parses, even if no matching Activity element is
         // found below.
         this.mDynamicMembersInitialized = true;

         List<DynamicPropertyInfo> properties = new List<DynamicPropertyInfo>();
         List<DynamicMethodInfo> methods = new List<DynamicMethodInfo>();

         XmlNode node = null;
         // A null ActivityName is treated as empty so that the comparison below never dereferences
         // null.
         string activityName = this.ActivityName ?? string.Empty;
         // With the default aliases the query is //Activities/Activity, which selects Activity
         // elements directly under an Activities element anywhere in the document.
         XmlNodeList candidates = doc.SelectNodes(string.Format("//{0}/{1}", this.GetActivitiesAlias(), this.GetActivityAlias()));
         if (candidates != null)
         {
            foreach (XmlNode candidate in candidates)
            {
               // Only the first element whose Name equals ActivityName exactly is used; later
               // elements with the same Name are ignored.
               if (candidate.Attributes != null && candidate.Attributes[NAME_ATTRIB] != null && candidate.Attributes[NAME_ATTRIB].Value == activityName)
               {
                  node = candidate;
                  break;
               }
            }
         }

         // With no matching activity the method returns without updating, so members from an
         // earlier match remain.
         if (node == null)
         {
            return;
         }

         // Children without attributes, such as text or comment nodes, and children without a Name
         // are traced and skipped. Elements other than Value and List are ignored without a trace.
         foreach (XmlNode item in node.ChildNodes)
         {
            if (item.Attributes == null)
            {
               Diagnostic.TraceError(TraceCategory.INTERACTION_HOST, this, "No xml attributes for: " + item.OuterXml);
               continue;
            }

            // The Name Attribute	
            string name = string.Empty;
            if (item.Attributes[NAME_ATTRIB] != null)
            {
               name = item.Attributes[NAME_ATTRIB].Value;
            }

            if (string.IsNullOrEmpty(name))
            {
               Diagnostic.TraceError(TraceCategory.INTERACTION_HOST, this, "Activity property has no name: " +  item.OuterXml);
               continue;
            }

            // Compared ignoring case, so value and VALUE elements also define properties.
            if (string.Compare(item.Name, VALUE_NODE, true, CultureInfo.InvariantCulture) == 0)
            {
               // The Type Attribute
               string typeName = string.Empty;
               if (item.Attributes[TYPE_ATTRIB] != null)
               {
                  typeName = item.Attributes[TYPE_ATTRIB].Value;
               }

               if (string.IsNullOrEmpty(typeName))
               {
                  Diagnostic.TraceError(TraceCategory.INTERACTION_HOST, this, "Activity property has no type: " + item.OuterXml);
                  continue;
               }

               Type type;
               // A type name that fails with ApplicationException skips only this property; any
               // other exception propagates out of the method.
               try
               {
                  type = InteractionParser.GetTypeFromString(typeName);
               }
               catch (ApplicationException ex)
               {
                  Diagnostic.TraceError(TraceCategory.INTERACTION_HOST, this, "Error resolving Activity property type: " + typeName);
                  Diagnostic.PublishException(ex);
                  continue;
               }

               // Each accepted Value element becomes one property with its Name attribute and the
               // resolved type.
               DynamicPropertyInfo info = new DynamicPropertyInfo(name, type, true, true, false, MemberVisibilityLevel.DefaultOn);
               properties.Add(info);
            }
            else if (string.Compare(item.Name, "List", true, CultureInfo.InvariantCulture) == 0)
            {
               // Position counter for the generated method's parameters. It advances only when a
               // child is accepted, so skipped children leave no gaps: children A, one without a
               // type, then B give A position 0 and B position 1.
               int i = 0;

               List<DynamicParameterInfo> dynParameters = new List<DynamicParameterInfo>();

               foreach (XmlNode child in item.ChildNodes)
               {
                  if (child.Attributes == null)
                  {
                     Diagnostic.TraceError(TraceCategory.INTERACTION_HOST, this, "No xml attributes for: " + child.OuterXml);
                     continue;
                  }

                  // The Name Attribute	
                  string pName = string.Empty;
                  if (child.Attributes[NAME_ATTRIB] != null)
                  {
                     pName = child.Attributes[NAME_ATTRIB].Value;
                  }

                  if (string.IsNullOrEmpty(pName))
                  {
                     Diagnostic.TraceError(TraceCategory.INTERACTION_HOST, this, "Activity 'List' property has no name: " + child.OuterXml);
                     continue;
                  }

                  // The Type Attribute
                  string pTypeName = string.Empty;
                  if (child.Attributes[TYPE_ATTRIB] != null)
                  {
                     pTypeName = child.Attributes[TYPE_ATTRIB].Value;
                  }

                  if (string.IsNullOrEmpty(pTypeName))
                  {
                     Diagnostic.TraceError(TraceCategory.INTERACTION_HOST, this, "Activity 'List' property has no type: " + child.OuterXml);
                     continue;
                  }

                  Type pType;
                  try
                  {
                     pType = InteractionParser.GetTypeFromString(pTypeName);
                  }
                  catch (ApplicationException ex)
                  {
                     Diagnostic.TraceError(TraceCategory.INTERACTION_HOST, this, "Error resolving Activity 'List' property type: " + pTypeName);
                     Diagnostic.PublishException(ex);
                     continue;
                  }

                  dynParameters.Add(new DynamicParameterInfo(pName, pType, true, false, i));
                  i++;
               }

               // A List named Contact yields a void method AddContactItem whose parameters are the
               // accepted children in document order; a List with no usable children still yields
               // a method with no parameters.
               string methodName = string.Format("Add{0}Item", name);
               DynamicMethodInfo info = new DynamicMethodInfo(methodName, dynParameters.ToArray(), typeof(void));

               methods.Add(info);
            }
         }

         // Properties are replaced first; then the List methods and any start methods from the
         // derived class are applied together in one update.
         this.mDynamicMembers.UpdateProperties(properties);

         // A null result from GetStartMethods is allowed and adds nothing.
         IEnumerable<DynamicMethodInfo> startMethods = this.GetStartMethods();

         if (startMethods != null)
         {
            methods.AddRange(startMethods);
         }

         this.mDynamicMembers.UpdateMethods(methods);
      }

      /// <summary>
      /// Invokes the method.
      /// </summary>
      /// <param name="methodName">Name of the method.</param>
      /// <param name="parameters">The parameters.</param>
      /// <param name="source">The source.</param>
      /// <returns>Any out parameter value.</returns>
      [MemberVisibility(MemberVisibilityLevel.None)]
      public object InvokeMethod(string methodName, object[] parameters, string source)
      {
            // Resolves the method by name on this instance; an unknown name raises
            // ApplicationException.
            MethodInfo methodInfo = Reflector.GetDynamicMethod(methodName, this);
            if (methodInfo == null)
            {
               throw new ApplicationException("Could not find method: " + methodName);
            }

            // ensure parameter counts are are the same
            ParameterInfo[] methodParams = methodInfo.GetParameters();

            // The argument array must match the declared parameter count exactly, out parameters
            // included.
            if (methodParams.Length != parameters.Length)
            {
               throw new ApplicationException(string.Format("Parameter count mismatch.  Expected {0} parameter(s).  Received {1} paramter(s).", methodParams.Length, parameters.Length));
            }

            // The host's active key is used unless an interactionKey parameter is present.
            // maxExecutionTime stays -1 when no such parameter is supplied or its value is not an
            // int.
            bool useActiveKey = true;
            object interactionKey = null;
            int maxExecutionTime = -1;

            // process the input parameters
            Dictionary<string, object> methodParamValues = new Dictionary<string, object>();

            for (int i = 0; i < parameters.Length; i++)
            {
               object paramValue = parameters[i];
               ParameterInfo methodParam = methodParams[i];

               if (paramValue != null)
               {
                  // Non-null values must be convertible to the declared parameter type; null
                  // values pass without a check.
                  if (ConvertHelper.CanConvert(methodParam.ParameterType, paramValue.GetType()) == false)
                  {
                     throw new ApplicationException(string.Format("Parameter type mismatch.  Value: '{0}' valueType: '{1}', paramType: '{2}", paramValue, paramValue.GetType(), methodParam.ParameterType));
                  }
               }

               // Parameters named interactionKey and maxExecutionTime, compared ignoring case, are
               // taken out and passed separately, so they never appear in the dictionary given to
               // the derived class.
               if (string.Compare(methodParam.Name, "interactionKey", StringComparison.InvariantCultureIgnoreCase) == 0)
               {
                  useActiveKey = false;
                  interactionKey = paramValue;
               }
               else if (string.Compare(methodParam.Name, "maxExecutionTime", StringComparison.InvariantCultureIgnoreCase) == 0)
               {
                  if (paramValue is int)
                  {
                     maxExecutionTime = (int)paramValue;
                  }
                  // Require a paramValue of type int if it is not null
                  else if (paramValue != null)
                  {
                     Diagnostic.TraceError(TraceCategory.INTERACTION_HOST, string.Format("BaseActivity.InvokeMethod() - maxExecutionTime param value is not an int.  paramValue: '{0}'", paramValue));
                  }
               }
               else
               {
                  // Every other parameter, out parameters with their current value included, is
                  // keyed by its declared name.
                  methodParamValues.Add(methodParam.Name, paramValue);
               }
            }

            // An explicit interactionKey parameter wins even when its value is null.
            if (useActiveKey == true)
            {
               interactionKey = this.mInteractionHost.ActiveKey;
            }

            // Check for 'List' parameters
            if (methodName.StartsWith("Add", StringComparison.InvariantCultureIgnoreCase) &&
               methodName.EndsWith("Item", StringComparison.InvariantCultureIgnoreCase))
            {
               // For AddContactItem (length 14), the start is 3 and the length is 14 - (3 + 4) =
               // 7, which gives Contact.
               int beginIx = "Add".Length;
               int endIx = methodName.Length - ("Add".Length + "Item".Length);

               // Any method name of the form Add…Item takes this path, start methods included;
               // AddItem itself yields an empty list name.
               string listParamName = methodName.Substring(beginIx,endIx);

               this.AddListParamValues(listParamName, methodParamValues);

               // List methods never reach the protected InvokeMethod; they always return null and
               // write no out parameters.
               return null;
            }

            // The derived class receives the dictionary and must leave each out parameter's value
            // under its name. The loop below reads it back with the indexer, which throws
            // KeyNotFoundException for a missing key.
            object ret = this.InvokeMethod(interactionKey, methodName, methodParamValues, maxExecutionTime);

            // out parameter processing
            for (int i = 0; i < methodParams.Length; i++)
            {
               ParameterInfo param = methodParams[i];

               // set the 'out' parameter values
               if (param.IsOut == true)
               {
                  // Out values are written into the caller's argument array at the matching
                  // position.
                  parameters[i] = methodParamValues[param.Name];
               }
            }

            return ret;
      }


      /// <summary>
      /// one-time processing once a serialized object has been completely deserialized
      /// </summary>
      /// <param name="sender">the deserialized object</param>
      [MemberVisibility(MemberVisibilityLevel.None)]
      public virtual void OnDeserializationComplete(object sender)
      {
         // Requires a site, and returns early in design or build mode; outside those modes the
         // interaction host must be available from the site or an exception is thrown.
         if (this.Site == null)
         {
            throw new ApplicationException("Component is not sited");
         }

         if (this.Site.DesignMode == true || RaltaRix.Design.ComponentSite.InBuildMode(this) == true)
         {
            return;
         }

         this.mInteractionHost = this.Site.GetService(typeof(IInteractionHost)) as IInteractionHost;
         if (this.mInteractionHost == null)
         {
            throw new ApplicationException("Could not get IInteractionHost");
         }

         if (this.Site.DesignMode == false)
         {
            this.RefreshConfiguration();
         }
      }

      /// <summary>
      /// Handles the InitializationComplete notification.
      /// </summary>
      /// <param name="sender">The object in the BeginInit/EndInit block that has completed initialization.</param>
      [MemberVisibility(MemberVisibilityLevel.None)]
      public virtual void OnInitializationComplete(object sender)
      {
         // Recorded before the early return, so ActivityName changes trigger refreshes from now on
         // even when members were already built.
         this.mInitializationComplete = true;

         // Skipped when an earlier configuration load already parsed successfully.
         if (this.mDynamicMembersInitialized == true)
         {
            return;
         }

         //
         // if the watcher doesn't call the initailizer,
         // then call it here
         //
         if (this.Site == null)
         {
            throw new ApplicationException("InteractionManager not sited.");
         }

         // When available, the member change service brackets the refresh with BeginUpdate and
         // EndUpdate. The finally block ends the update even if the refresh throws.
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
   }

}
