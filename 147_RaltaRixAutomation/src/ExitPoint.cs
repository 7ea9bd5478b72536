/*
 * Defines the exit node of an automation, which is bound to that automation's single EntryPoint.
 * During Initialize it finds the EntryPoint, takes its UniqueId as InstanceUniqueId, and on first
 * creation builds output properties from the EntryPoint's method signature. At run time DoWork
 * pulls its input values and writes each one into the EntryPoint, then marks itself on the
 * EntryPoint's arguments as the exit that ran. The parameter-host methods forward to the
 * EntryPoint, so both ends work on one shared signature. Paste support checks that the target
 * automation has the same EntryPoint and keeps display names unique.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using RaltaRix.Design;
using RaltaRix.Diagnostics;
using RaltaRix.DynamicMembers;
using RaltaRix.Reflection;
using RaltaRix.Serialization;
using RaltaRix.TypeManagement;
using RaltaRix.Utils;
using RaltaRix.Utils.Extensions;

namespace RaltaRix.Automation
{
    /// <summary>
    /// Represents an ExitPoint in a RaltaRix Automation.
    /// </summary>
    [Serializable]
    [ConnectionBlock("RaltaRix.Automation.Design.ConnectionBlocks.MultiExitPointBlock", "RaltaRix.Automation.Design", true)]
    public class ExitPoint : ConnectableWorker, IParamHost, IValidatePaste
    {
        private EntryPoint mEntryPoint;
        private string mExitPointName;
        private readonly ObservableCollection<object> mControlList = new ObservableCollection<object>();

        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.AutomationInternal)]
        public EntryPoint EntryPoint
        {
            get { return mEntryPoint; }
            set { mEntryPoint = value; }
        }

        /// <summary>
        /// The setter always runs ValidateDisplayName. That call can assign a new name, which
        /// re-enters this setter once. The replacement name is already unique, so the nested check
        /// leaves it unchanged.
        /// </summary>
        [Browsable(false)]
        [ExtendedMetadata(true)]
        public override string DisplayName
        {
            get { return mExitPointName; }
            set
            {
                mExitPointName = value;
                ValidateDisplayName(this);
            }
        }

        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.AutomationInternal)]
        public override string MemberDetails
        {
            // The getter ignores the base value and builds the text from DisplayName, for example
            // ".ExitPoint1". The setter still stores into the base.
            get { return "." + DisplayName; }
            set { base.MemberDetails = value; }
        }

        /// <summary>
        /// Collects the display names of every other ExitPoint in the same automator's container.
        /// If this name is empty or already used, it assigns "ExitPoint" or the first free
        /// "ExitPointN", counting from 1. Example: with "ExitPoint" and "ExitPoint1" taken, the new
        /// name is "ExitPoint2".
        /// </summary>
        private static void ValidateDisplayName(ExitPoint exitPoint)
        {
            var automator = (Automator)HierarchyHelper.GetDesignComponentForInstance(exitPoint);
            var exitPointNames = new List<string>();
            foreach (IComponent component in automator.Container.Components)
            {
                if (component is ExitPoint && component != exitPoint)
                    exitPointNames.Add(((ExitPoint)component).DisplayName);
            }
            if (string.IsNullOrEmpty(exitPoint.DisplayName) || exitPointNames.Contains(exitPoint.DisplayName))
            {
                string nextValidName = "ExitPoint";
                if (exitPointNames.Contains(nextValidName))
                {
                    int numExtension = 1;
                    while (true)
                    {
                        if (!exitPointNames.Contains("ExitPoint" + numExtension))
                        {
                            nextValidName = "ExitPoint" + numExtension;
                            break;
                        }
                        numExtension += 1;
                    }
                }
                exitPoint.DisplayName = nextValidName;
            }
        }

        protected override void Initialize(IServiceProvider serviceProvider, bool initialCreate)
        {
            // A name check runs on first creation, or when the inherited mDisplayName is empty, so
            // a fresh or unnamed exit point gets a unique name.
            if (initialCreate || string.IsNullOrEmpty(mDisplayName))
                ValidateDisplayName(this);

            var automator = (Automator)HierarchyHelper.GetDesignComponentForInstance(this);
            mEntryPoint = automator.GetEntryPoint();
            if (mEntryPoint == null)
                throw new NullReferenceException("Could not find EntryPoint for Automation: " + automator.Name);

            // InstanceUniqueId is set before base.Initialize. If base.Initialize leaves it equal
            // to this component's own UniqueId, it is pointed back at the EntryPoint afterward.
            // CanPaste relies on this id to match the EntryPoint.
            InstanceUniqueId = mEntryPoint.UniqueId;

            base.Initialize(serviceProvider, initialCreate);

            if (InstanceUniqueId == UniqueId)
                InstanceUniqueId = mEntryPoint.UniqueId;

            // Output properties are created from the signature only on first creation. Loaded
            // instances keep the properties they already have.
            if (initialCreate)
                SyncWithSignature();
        }

        protected override void DoCustomWork(object instance, Hashtable inputValueHash, Hashtable outputValueHash, ExecutionEventArgs e) { }

        protected override void CreateDataFittings() { }

        [MemberVisibility(MemberVisibilityLevel.AutomationInternal)]
        public override void DoWork(object sender, ExecutionEventArgs e)
        {
            // Null args means this execution was not started through this ExitPoint's EntryPoint,
            // so nothing is copied.
            EntryPointExecutionArgs args = EntryPointExecutionArgs.GetEntryPointArgs(e, EntryPoint);
            if (args == null)
            {
                Diagnostic.TraceVerbose(TraceCategory.AUTOMATION, "ExitPoint executed but automation was on initiated by EntryPoint");
                return;
            }

            ConnectRuntimeLinks(this);
            // Each pulled input is written to the EntryPoint as a property value under the same
            // name. ExitPointExecuted is set only after all values are written.
            Hashtable inputHash = PullData(this, e);

            //copy all inputs to the EntryPoint
            foreach (string name in inputHash.Keys)
                EntryPoint.SetPropertyValue(name, inputHash[name], e);

            //let the EntryPoint know we're finished
            args.ExitPointExecuted = this;
        }

        /// <summary>
        /// Makes this component's dynamic properties match the EntryPoint method: one property per
        /// out parameter, with the parameter's type, plus "Result" with the return type. Existing
        /// properties have their type changed when it differs. Any other dynamic property is
        /// removed. Example: for bool M(int a, out string b), only b (string) and Result (bool)
        /// remain.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.AutomationInternal)]
        public void SyncWithSignature()
        {
            var methodInfo = EntryPoint.GetMethodInfo();
            var outParams = new List<PropertyInfo>();

            foreach (ParameterInfo paramInfo in methodInfo.GetParameters())
            {
                if (paramInfo.IsOut)
                {
                    var dynamicParamInfo = Reflector.GetDynamicProperty(paramInfo.Name, this) as DynamicPropertyInfo;

                    //if no existing param is found, create it
                    if (dynamicParamInfo == null)
                    {
                        var newParam = DynamicMembers.AddProperty(paramInfo.Name, paramInfo.ParameterType, true, true, MemberVisibilityLevel.AutomationInternal);
                        dynamicParamInfo = newParam;
                    }
                    //update pre-existing property with any new type definitions
                    else if (dynamicParamInfo.PropertyType != paramInfo.ParameterType)
                        DynamicMembers.ChangePropertyType(paramInfo.Name, paramInfo.ParameterType);

                    outParams.Add(dynamicParamInfo);
                }
            }

            var resultParam = Reflector.GetDynamicProperty("Result", this) as DynamicPropertyInfo;

            //if no existing param is found, create it
            if (resultParam == null)
            {
                var newParam = DynamicMembers.AddProperty("Result", methodInfo.ReturnType, true, true);
                resultParam = newParam;
            }
            //update pre-existing property with any new type definitions
            else if (resultParam.PropertyType != methodInfo.ReturnType)
                DynamicMembers.ChangePropertyType("Result", methodInfo.ReturnType);

            outParams.Add(resultParam);

            //cleanup any properties that are no longer out-parameters of the signature
            foreach (DynamicPropertyInfo dynamicParamInfo in DynamicMembers.GetProperties())
            {
                if (!outParams.Contains(dynamicParamInfo))
                    DynamicMembers.Remove(dynamicParamInfo);
            }
        }

        /// <summary>
        /// Returns every dynamic property, keeping their order, but moves "Result" to the end.
        /// Example: members Result, b, c become b, c, Result.
        /// </summary>
        public DynamicPropertyInfo[] GetOutputParameters()
        {
            var outParams = new List<DynamicPropertyInfo>();

            DynamicPropertyInfo resultParam = null;

            foreach (IDynamicMember dynamicMember in DynamicMembers)
            {
                if (dynamicMember is DynamicPropertyInfo)
                {
                    var dynamicProperty = (DynamicPropertyInfo)dynamicMember;
                    if (dynamicProperty.Name == "Result")
                        resultParam = dynamicProperty;
                    else
                        outParams.Add(dynamicProperty);
                }
            }

            //we always want Result to be the last param so it is the default for drag/drop operations
            if (resultParam != null)
                outParams.Add(resultParam);

            return outParams.ToArray();
        }

        [MemberVisibility(MemberVisibilityLevel.AutomationInternal)]
        public override bool ShouldUpdateDependency()
        {
            return false;
        }

        [MemberVisibility(MemberVisibilityLevel.AutomationInternal)]
        public override string GetPlaybackDescription(bool eventLink)
        {
            return Automator.Name + "." + DisplayName;
        }

        [ControlList]
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.AutomationInternal)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public IList Controls
        {
            // While the designer is copying, this returns the EntryPoint's TypeProxy controls
            // whose AliasName matches one of the EntryPoint's output parameters. While pasting, it
            // returns mControlList as the target for deserialized content. At all other times it
            // returns an empty array, so nothing is serialized.
            get
            {
                var designerHost = Site?.GetService<IDesignerHost>(false);
                var extendedRootDesigner = designerHost?.GetDesigner(designerHost.RootComponent) as IExtendedRootDesigner;
                if (extendedRootDesigner != null && extendedRootDesigner.Copying)
                {
                    var entryPointOutputs = this.EntryPoint.GetOutputParameters();
                    // Only the controls that affect output args are relevant
                    return this.EntryPoint.Controls.OfType<TypeProxy>().Where(typeProxy => entryPointOutputs.Any(param => param.AliasName == typeProxy.AliasName)).ToList();
                }

                if (extendedRootDesigner != null && extendedRootDesigner.Pasting)
                    return mControlList;

                return new object[0];
            }
        }

        /// <summary>
        /// All parameter operations from here on forward to the EntryPoint. The exit point's
        /// parameter list is the EntryPoint's input parameter list.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.AutomationInternal)]
        public DynamicParameterInfo[] GetParameters()
        {
            return EntryPoint.GetInputParameters();
        }

        [MemberVisibility(MemberVisibilityLevel.AutomationInternal)]
        public void AddParameter(string paramName, Type paramType, bool isIn, bool isOut)
        {
            EntryPoint.AddParameter(paramName, paramType, isIn, isOut);
        }

        [MemberVisibility(MemberVisibilityLevel.AutomationInternal)]
        public void RemoveParameter(string paramName)
        {
            EntryPoint.RemoveParameter(paramName);
        }

        [MemberVisibility(MemberVisibilityLevel.AutomationInternal)]
        public bool ChangeParameterType(string paramName, Type newType)
        {
            return EntryPoint.ChangeParameterType(paramName, newType);
        }

        [MemberVisibility(MemberVisibilityLevel.AutomationInternal)]
        public void RenameParameter(string oldName, string newName)
        {
            EntryPoint.RenameParameter(oldName, newName);
        }

        [MemberVisibility(MemberVisibilityLevel.AutomationInternal)]
        public DynamicParameterInfo GetParameter(string paramName)
        {
            return EntryPoint.GetParameter(paramName);
        }

        public ComponentIdentity GetParamProxyId(string paramName)
        {
            return EntryPoint.GetParamProxyId(paramName);
        }

        public DynamicMethodInfo GetMethodInfo()
        {
            return EntryPoint.GetMethodInfo();
        }

        [MemberVisibility(MemberVisibilityLevel.AutomationInternal)]
        public bool CanPaste(IDesignerHost designerHost)
        {
            // Pasting is refused, with a message to the user, when the target automation has no
            // EntryPoint or its EntryPoint's UniqueId differs from this component's
            // InstanceUniqueId. When pasting is accepted, the name is checked again so it does not
            // clash with exit points already in the target.
            var automator = (Automator)HierarchyHelper.GetDesignComponentForInstance(this);
            var entryPoint = automator.GetEntryPoint();

            if (entryPoint == null)
            {
                MessageBox.Show("Exit Point will not be pasted.  There is no Entry Point in this automation.");
                return false;
            }

            if (entryPoint.UniqueId != InstanceUniqueId)
            {
                MessageBox.Show("Exit Point may only be pasted onto the same automation as its associated Entry Point.");
                return false;
            }

            ValidateDisplayName(this);

            return true;
        }

        /// <summary>
        /// If a control does not want be added to a container in a copy/paste/cut/delete scenario, return false from this message
        /// </summary>
        /// <returns></returns>
        [MemberVisibility(MemberVisibilityLevel.AutomationInternal)]
        public bool CheckBeforeAddToContainer()
        {
            return false;
        }
    }
}
