/*
 * Acts as a workflow activity that a robot drives: once deserialized at runtime it registers with
 * the site's IRobotActivityManager, and when disposed it unregisters. The robot reports its result
 * through SetCompletionStatus, and callers read that result back with GetCompletionStatus. Each
 * time the activity starts, its own handler resets the stored status. The configured class fields
 * become string dynamic properties, one per field label.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.ComponentModel;
using System.Reflection;
using RaltaRix.Design;
using RaltaRix.Diagnostics;
using RaltaRix.DynamicMembers;
using RaltaRix.Interactions.Robotics;
using RaltaRix.TypeManagement;
using RaltaRix.Utils.Extensions;
using Torrovio.RaltaRix;

namespace RaltaRix.Interactions.Controls
{
    [Scope(ConnectableScope.Global, true)]
    public class RobotActivity : Activity, IRobotActivity
    {
        #region Public Members

        /// <summary>
        /// The same list instance is always returned by Fields, so the editor and the designer
        /// serializer change its contents in place rather than replacing it.
        /// </summary>
        private readonly List<ClassField> mClassFields = new List<ClassField>();
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Private)]
        public override bool UsesInteractionXml => false;

        [Category("Robotics")]
        [Description("The Class associated with this activity")]
        public string ClassName { get; set; }

        [Category("Robotics")]
        [Description("The Class fields associated with this activity")]
        [Editor("Torrovio.Interactions.Controls.Design.UI.Editors.ClassFieldSelectionEditor, Torrovio.Interactions.Controls.Design", typeof(System.Drawing.Design.UITypeEditor))]
        [TypeConverter(typeof(ClassFieldsConverter))]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public List<ClassField> Fields => mClassFields;

        #endregion

        #region Robot fields

        /// <summary>
        /// Completion state written by SetCompletionStatus, read by GetCompletionStatus and reset
        /// in OnActivityStarted.
        /// </summary>
        private CompletionStatus mStatus;
        private string mCode = string.Empty;
        private string mMessage = string.Empty;

        #endregion

        public RobotActivity()
        {
            ActivityType = "Robot";
        }

        /// <summary>
        /// Public entry point for rebuilding the field-based dynamic properties after Fields has
        /// changed.
        /// </summary>
        public void RefreshDynamicMembers()
        {
            InitializeDynamicMembers();
        }


        [MemberVisibility(MemberVisibilityLevel.Private)]
        public void Start() { }

        public override void OnDeserializationComplete(object sender)
        {
            base.OnDeserializationComplete(sender);

            // Registration only happens in runtime mode; if the site or the manager service is
            // missing, the method returns without registering or tracing.
            if (ComponentSite.InRuntimeMode(this))
            {
                IRobotActivityManager robotActivityManager = this.Site?.GetService<IRobotActivityManager>(true);
                if (robotActivityManager == null)
                {
                    return;
                }

                robotActivityManager.RegisterActivity(this);
                Diagnostic.TraceVerbose(TraceCategory.ROBOTICS, $"Successfully registered {nameof(RobotActivity)} '{Site?.Name}' with {nameof(ActivityName)} '{ActivityName}'.");
            }
        }

        [MemberVisibility(MemberVisibilityLevel.Minimal)]
        public void SetCompletionStatus(CompletionStatus status, string code, string message)
        {
            this.mStatus = status;
            this.mCode = code;
            // Only the message is capped, and the code is stored as given; a 300-character message
            // keeps its first 256 characters, and a null message is stored as null.
            if (message != null && message.Length > 256)
            {
                this.mMessage = message.Substring(0, 256);
            }
            else
            {
                this.mMessage = message;
            }
        }

        [MemberVisibility(MemberVisibilityLevel.Minimal)]
        public void GetCompletionStatus(out CompletionStatus status, out string code, out string message)
        {
            status = this.mStatus;
            code = this.mCode;
            message = this.mMessage;
        }

        protected override void InitializeDynamicMembers()
        {
            List<DynamicPropertyInfo> properties = new List<DynamicPropertyInfo>();

            // Process fields
            foreach (var field in this.Fields)
            {
                // Each field label is turned into a property name, and every generated property is
                // typed as string with Minimal visibility.
                string propertyName = RoboticsApiHelper.FormatLabelAsPropertyName(field.Label);
                var dynamicProperty = new DynamicPropertyInfo(propertyName, typeof(string),
                    true, true, false, MemberVisibilityLevel.Minimal);
                properties.Add(dynamicProperty);
            }

            // The complete list built from the current Fields is passed on in one call, so an
            // empty Fields list passes an empty list.
            this.mDynamicMembers.UpdateProperties(properties);
        }

        protected override void Dispose(bool disposing)
        {
            // Unregistration mirrors the registration in OnDeserializationComplete and runs before
            // base.Dispose; with no manager available it is skipped silently.
            if (ComponentSite.InRuntimeMode(this))
            {
                IRobotActivityManager robotActivityManager =
                    this.Site?.GetService<IRobotActivityManager>(false);
                if (robotActivityManager != null)
                {
                    robotActivityManager.UnregisterActivity(this);
                    Diagnostic.TraceVerbose(TraceCategory.ROBOTICS, $"Successfully unregistered {nameof(RobotActivity)} '{Site?.Name}' with {nameof(ActivityName)} '{ActivityName}'.");
                }
            }

            base.Dispose(disposing);
        }

        #region Event - ActivityStarted

        protected override void OnActivityStarted(object sender, ActivityEventArgs e)
        {
            // Each start clears the previous run's result back to Success with an empty code and
            // message, so a robot that never reports leaves a success status.
            this.mStatus = CompletionStatus.Success;
            this.mCode = string.Empty;
            this.mMessage = string.Empty;
        }

        // Hide the ShouldRaiseEvent member
        [MemberVisibility(MemberVisibilityLevel.Private)]
        public override bool ShouldRaiseEvent(MethodInfo methodInfo, EventArgs args)
        {
            if (!VerifyActivityEventArgs(args))
                return false;

            // For the started event, the base decision is bypassed, so once the args pass
            // verification the reset handler is always raised.
            if (methodInfo.Name == ACTIVITY_STARTED_METHOD)
            {
                return true; 
            }

            return base.ShouldRaiseEvent(methodInfo, args);
        }

        // Hide the GetInvocationList member
        [MemberVisibility(MemberVisibilityLevel.Private)]
        public override ICollection<Delegate> GetInvocationList(string eventHandlerName)
        {
            if (eventHandlerName == ACTIVITY_STARTED_METHOD)
            {
                var list = new List<Delegate>();

                // Primary event
                list.Add(new Action<object, ActivityEventArgs>(OnActivityStarted));

                // Additional
                list.AddRange(base.GetInvocationList(ACTIVITY_STARTED_METHOD));
                return list;
            }

            return base.GetInvocationList(eventHandlerName);
        }

        #endregion
    }
}
