/*
 * Represents one component member or instance as a block on the automation design canvas, built on
 * the Go diagram library, and keeps its fittings, key ports and links consistent as the underlying
 * component changes. Service events for member, name and instance-type changes lead to relayout or
 * member replacement; when fittings are rebuilt, their links are captured as port pairs and
 * reattached afterwards. CheckErrors sets the display style, and UpdateStyle paints the header and
 * border from it. Shadow-add and shadow-replace preview a change with shadow styling until it is
 * committed or cancelled. Deserialize fills the key id lists that Initialize prunes and hands to a
 * new KeyFittingBlock, and Dispose detaches the event handlers that Initialize attached.
 */
#pragma warning disable CS0649

namespace RaltaRix.Automation.Design.ConnectionBlocks
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.ComponentModel.Design;
	using System.Drawing;
	using System.IO;
	using System.Linq;
	using System.Reflection;
	using System.Windows.Forms;
	using System.Xml;
	using System.Xml.XPath;
	using RaltaRix;
	using RaltaRix.Automation;
	using RaltaRix.Design;
	using RaltaRix.DynamicMembers;
	using RaltaRix.Reflection;
	using RaltaRix.Serialization;
	using RaltaRix.Solution;
	using RaltaRix.Utils;
	using RaltaRix.Utils.Extensions;
    using RaltaRix.Automation.Compilation;
	using RaltaRix.Automation.Design.Debugging;
    using RaltaRix.Automation.Design.Services;
    using RaltaRix.Automation.Design.Validators;
    using RaltaRix.Diagnostics;

	using Reflector = Reflection.Reflector;
	using Torrovio.RaltaRix;
	using Torrovio.RaltaRix.Design;
	using Torrovio.RaltaRix.Services;
    using Northwoods.Go;

    /// <summary>
    /// A subclass of <see cref="CustomConnectionBlock"/> that encupsulates the DynamicMember instance and its
    /// respective connection points including, optionally, inteactive window connection ports, as well as key
    /// ports to pass fitting input and output parameters over data, control, decision and key antecedent links
    /// </summary>
    [Serializable()]
    [System.Diagnostics.DebuggerDisplay("{ConnectableHost.ToString()}")]
    public class ConnectionBlock
        : CustomConnectionBlock,
        IContextMenuProvider,
        IDecisionPortBlock,
        IAddBlockMember
    {
        /// <summary>
        /// Visual state picked by CheckErrors or the shadow operations and turned into colors,
        /// borders and fonts by UpdateStyle; Normal makes UpdateStyle leave the base styling alone.
        /// </summary>
        protected enum DisplayStyle
        {
            Normal,
            Error, // can not work
            ShadowingInstance, // ShadowingInstance
            Warning, // can work but not recommended
            Deprecated, // deprecated
            Placeholder // placeholder block
        }

        /// <summary>
        /// Simple class used to stage fitting connections.
        /// </summary>
        private class FittingData
        {
            internal List<LinkData> InputLinks
            {
                get { return mInputLinks; }
            }

            internal List<LinkData> OutputLinks
            {
                get { return mOutputLinks; }
            }

            public FittingData()
            {
            }

            /// <summary>
            /// Keeps only the two endpoint ports of a link, because the link object itself goes
            /// away with the old fitting block while the ports on the other blocks remain.
            /// </summary>
            internal class LinkData
            {
                private ConnectionPort mSourcePort;
                private ConnectionPort mTargetPort;

                public LinkData(AutomationLink link)
                {
                    mSourcePort = link.SourcePort;
                    mTargetPort = link.TargetPort;
                }

                internal ConnectionPort TargetPort
                {
                    get { return mTargetPort; }
                }

                internal ConnectionPort SourcePort
                {
                    get { return mSourcePort; }
                }
            }

            private List<LinkData> mInputLinks = new List<LinkData>();
            private List<LinkData> mOutputLinks = new List<LinkData>();
        }

        /// <summary>
        /// Element names written by Serialize and read back by Deserialize; changing them breaks
        /// loading of blocks saved under the old names.
        /// </summary>
        private const string KEY_CONTEXT_ID = "KeyContextId";
        private const string UPSTREAM_KEYED_IDS = "UpstreamKeyedIds";
        private const string UPSTREAM_KEY_ID = "UpstreamKeyId";
        private const string OVERRIDDEN_IDS = "OverriddenIds";

        /// <summary>
        /// Lookup owned by this block and emptied whenever the fittings are cleared, so it never
        /// outlives the fittings it refers to.
        /// </summary>
        private Hashtable mFittingFromFittingBlock = new Hashtable();

        /// <summary>
        /// Key context ids the user chose to override; loaded by Deserialize, pruned in Initialize
        /// to ids still in the instance's clone context list, and written back from the key fitting
        /// block on Serialize.
        /// </summary>
        private List<RaltaRix.Design.ComponentIdentity> mOverriddenKeyIds = new List<RaltaRix.Design.ComponentIdentity>();
        /// <summary>
        /// Upstream keyed ids loaded by Deserialize and used in Initialize to build the
        /// KeyFittingBlock; entries no longer in the base instance's clone context list are dropped
        /// first.
        /// </summary>
        private ArrayList mUpstreamKeyedIdList = new ArrayList();
        private KeyFittingBlock mKeyFittingBlock;

        /// <summary>
        /// Instance being previewed by ShadowReplaceInstance; while it is not Empty, GetBestWidth
        /// shows that instance's name in the label and uses the shadow style.
        /// </summary>
        private ComponentIdentity mShadowedInstanceId = ComponentIdentity.Empty;
        private DisplayStyle mDisplayStyle;

        private FittingBlock mExceptionFittingBlock;

        protected RaltaRix.DynamicMembers.IMemberChangeService mMemberChangeService;
        private Torrovio.RaltaRix.Design.IGlobalComponentChangeService mGlobalCompChangeService;
        private RaltaRix.Design.IAutomationUIBridge mAutomationUiBridgeService;
        private RaltaRix.Automation.Design.Services.IAutomationDesigner mAutomationDesigner;
        private Torrovio.RaltaRix.Services.IInstanceTypeChangedService mInstanceTypeChangedService;

        /// <summary>
        /// Member infos the host had before ShadowAddMembers ran; CancelShadowAddMembers restores
        /// them, and ApplyFittingCustomStyling bolds every fitting whose members are not in this
        /// list.
        /// </summary>
        private ArrayList mCommitedMembers = new ArrayList();
        /// <summary>
        /// Guards against re-entry: a second ShadowAddMembers while a preview is active does
        /// nothing, and Cancel does nothing without one.
        /// </summary>
        private bool mShadowAdding;
        private bool mShadowReplacing;
        private IAutomationDebuggerInfoService mAutomationDebuggerInfoService;
        private RaltaRix.Design.IDesignComponentErrorProvider mErrorProvider;

        /// <summary>
        /// Reverses Initialize: each service handler is detached so the long-lived services neither
        /// keep this block alive nor call into it after disposal, and errors reported through the
        /// error provider are removed first.
        /// </summary>
        public override void Dispose()
        {
            if (mErrorProvider != null)
            {
                mErrorProvider.RemoveComponentErrors(ConnectableUniqueId);
                mErrorProvider = null;
            }

            if (mMemberChangeService != null)
            {
                mMemberChangeService.MemberChanged -= new EventHandler<MemberChangedEventArgs>(MemberChangeService_MemberChanged);
                mMemberChangeService = null;
            }

            if (mGlobalCompChangeService != null)
            {
                mGlobalCompChangeService.ComponentChanged -= new ComponentChangedEventHandler(CompChangeService_ComponentChanged);
                mGlobalCompChangeService = null;
            }

            if (mInstanceTypeChangedService != null)
            {
                mInstanceTypeChangedService.InstanceTypeChanged -= new EventHandler<InstanceTypeChangedArgs>(InstanceTypeChangedService_InstanceTypeChanged);
                mInstanceTypeChangedService = null;
            }

            mFittingFromFittingBlock = null;
            mKeyFittingBlock = null;
            mCommitedMembers = null;
            mExceptionFittingBlock = null;
            mAutomationUiBridgeService = null;
            mAutomationDesigner = null;
            mAutomationDebuggerInfoService = null;

            base.Dispose();
        }

        public event EventHandler InstanceReplaced;
        public event EventHandler ShadowReplacing;

        public KeyFittingBlock KeyFittingBlock
        {
            get { return mKeyFittingBlock; }
        }

        /// <summary>
        /// Setting the same value is ignored, so UpdateStyle runs only on a real change of style.
        /// </summary>
        protected DisplayStyle Style
        {
            get { return mDisplayStyle; }
            set
            {
                if (value == mDisplayStyle)
                    return;

                mDisplayStyle = value;
                UpdateStyle();
            }
        }

        /// <summary>
        /// Returns an empty array instead of null when no key fitting block exists yet, so callers
        /// can check Length without a null test.
        /// </summary>
        public ComponentIdentity[] UpstreamKeyIds
        {
            get
            {
                if (mKeyFittingBlock == null)
                {
                    return new ComponentIdentity[0];
                }
                return mKeyFittingBlock.UpstreamKeyIds;
            }
        }

        // For children of services and enums, the last parent context id is not the connectable's
        // top level parent context id
        public ComponentIdentity TopLevelCloneContextId
        {
            get
            {
                // With ParentContextIds [A, B] this returns B; with no parent context ids it falls
                // back to the host's own CloneContextId.
                ComponentIdentity cid;
                if (ConnectableHost.ParentContextIds.Length > 0)
                    cid = ConnectableHost.ParentContextIds[ConnectableHost.ParentContextIds.Length - 1];
                else cid = ConnectableHost.CloneContextId;
                return cid;
            }
        }

        internal ComponentIdentity ShadowedInstanceId
        {
            get
            {
                return mShadowedInstanceId;
            }
        }

        /// <summary>
        /// Asks the debugger service to run until this block, naming the automator and the block by
        /// their string ids; GetService with true is expected to fail instead of returning null.
        /// </summary>
        private void RunToHere_Click(object sender, EventArgs e)
        {
            IAutomationDebuggerService debugger = ServiceProvider.GetService<IAutomationDebuggerService>(true);
            debugger.RunToBlock(AutomationDocument.Automator.UniqueId.ToString(), ConnectableUniqueId.ToString());
        }

        /// <summary>
        /// Rebuilds this block when a property member of its own instance changes, keeping the
        /// links of the matching fitting.
        /// </summary>
        private void MemberChangeService_MemberChanged(object sender, MemberChangedEventArgs e)
        {
            // Only property changes are handled; events and methods are not rebuilt here, and only
            // ConnectableProperties hosts can swap members.
            if (e.MemberInfo.MemberType != MemberTypes.Property)
                return;

            ConnectableProperties props = ConnectableHost as ConnectableProperties;
            if (props == null)
                return;

            // Use the InstanceUniqueId so the CloneContextId will be ignored in the unique id.
            if (e.InstanceUniqueId != ConnectableHost.InstanceUniqueId)
                return;

            // Works on a copy so the host's current MemberInfos stays untouched until
            // ReplaceMembers hands over the whole new array.
            MemberInfo[] orgMemberInfos = new MemberInfo[ConnectableHost.MemberInfos.Length];
            ConnectableHost.MemberInfos.CopyTo(orgMemberInfos, 0);

            MemberInfo origMemberInfo = null;

            // Members are matched by name, so the changed info replaces the entry with the same
            // name even if its type changed.
            for (int i = 0; i < orgMemberInfos.Length; i++)
                if (e.MemberInfo.Name == orgMemberInfos[i].Name)
                {
                    // change the old copy of the memberInfo with the new one
                    orgMemberInfos[i] = e.MemberInfo;
                    origMemberInfo = orgMemberInfos[i];
                    break;
                }

            // A change to a property this block does not show is ignored.
            if (origMemberInfo == null)
                return;

            FittingData fittingData = null;
            FittingBlock fittingBlock;

            // Find a matching fitting block so we can save its connections
            fittingBlock = GetMatchingBodyFitting(origMemberInfo);
            if (fittingBlock != null)
                fittingData = SaveFittingLinkData(fittingBlock);

            // Begin/End bracket the replacement so fitting updates are batched; the finally
            // ensures EndUpdateFittings runs even when ReplaceMembers throws.
            ConnectableHost.BeginUpdateFittings();
            try
            {
                ReplaceMembers(orgMemberInfos);
            }
            finally
            {
                ConnectableHost.EndUpdateFittings();
            }

            // Based on the type of the new/changed memberInfo, we find the recreate
            // matched fitting block and recreate the connections.
            if (fittingData != null)
            {
                FittingBlock newFittingBlock = GetMatchingBodyFitting(e.MemberInfo);
                if (newFittingBlock != null)
                {
                    RestoreFittingLinkData(newFittingBlock, fittingData);
                }
            }
        }

        /// <summary>
        /// Relayouts only when the Name of the type info for this block's own instance changes, so
        /// the header label shows the new name.
        /// </summary>
        private void CompChangeService_ComponentChanged(object sender, ComponentChangedEventArgs e)
        {
            if (e.Component == null)
                return;

            if (e.Member?.Name == "Name")
            {
                DesignComponentTypeInfo typeInfo = e.Component as DesignComponentTypeInfo;
                if (typeInfo != null)
                {
                    // NewValue and OldValue are compared with the object != operator, that is by
                    // reference, so a different object carrying the same name still triggers a
                    // layout.
                    if (this.InstanceUniqueId == ExtendedProperty.GetUniqueId(typeInfo) && e.NewValue != e.OldValue)
                        this.Layout();
                }
            }
        }

        /// <summary>
        /// Instance ids are compared as strings because the event carries the id as text.
        /// </summary>
        private void InstanceTypeChangedService_InstanceTypeChanged(object sender, InstanceTypeChangedArgs e)
        {
            // If we are not the block to replace, we return.
            if (e.InstanceUniqueId != ConnectableHost.InstanceUniqueId.ToString())
            {
                return;
            }

            if (RefreshLayoutRequired())
            {
                this.Layout();
            }

            // Error state is known only after RefreshLayoutRequired has run CheckErrors; a block
            // that now has errors loses its body fittings.
            if (mHasError)
            {
                ClearBodyFittings();
            }
        }

        // Saves the input and output data fitting connections
        private FittingData SaveFittingLinkData(FittingBlock fittingBlock)
        {
            FittingData fittingData = new FittingData();

            if (fittingBlock.InPort != null)
                foreach (AutomationLink link in fittingBlock.InPort.AutomationLinks)
                    fittingData.InputLinks.Add(
                        new FittingData.LinkData(link));

            if (fittingBlock.OutPort != null)
                foreach (AutomationLink link in fittingBlock.OutPort.AutomationLinks)
                    fittingData.OutputLinks.Add(
                        new FittingData.LinkData(link));

            return fittingData;
        }

        // Restores the input and output data fitting connections
        private void RestoreFittingLinkData(FittingBlock fittingBlock, FittingData fittingData)
        {
            if (fittingBlock.InPort != null)
                foreach (FittingData.LinkData linkData in fittingData.InputLinks)
                {
                    AutomationLink link = new AutomationLink();
                    link.FromPort = linkData.SourcePort;
                    link.ToPort = (IGoPort)fittingBlock.InPort;
                    link.PartID = ((AutomationDocument)this.Document).GetNextPartID();
                    this.Document.Add(link);
                }

            if (fittingBlock.OutPort != null)
                foreach (FittingData.LinkData linkData in fittingData.OutputLinks)
                {
                    AutomationLink link = new AutomationLink();
                    link.FromPort = (IGoPort)fittingBlock.OutPort;
                    link.ToPort = linkData.TargetPort;
                    link.PartID = ((AutomationDocument)this.Document).GetNextPartID();
                    this.Document.Add(link);
                }

            // Hide the links now if the fittingblock is collapsed
            if (fittingBlock.Collapsed)
                fittingBlock.HideLinks();
        }

        /// <summary>
        /// Opens the solution item behind a task-list entry; nothing happens unless the task, the
        /// host's site and a designer shell are all available.
        /// </summary>
        private void ConnectionBlockTaskListNavigator(object sender, TaskListNavigationEventArgs args)
        {
            if (args != null && args.Task != null && ConnectableHost.Site != null)
            {
                IDesignerShell shell = ConnectableHost.Site.GetService(typeof(IDesignerShell)) as IDesignerShell;

                if (shell != null)
                {
                    IDesignComponentSolutionItem solutionItem = args.Task.SolutionItem as IDesignComponentSolutionItem;
                    if (solutionItem != null)
                        solutionItem.Open();
                }
            }
        }

        // Replaces the members on this block, their fitting blocks, and the connections.
        // member info is obtained from the specified Component instance
        private void ReplaceMembersInfo(ComponentIdentity instanceUniqueIdentity)
        {
            IComponent newInstance = ComponentIndexService.GetInstance(
                instanceUniqueIdentity);

            // A missing instance is an error here, not a silent skip, since every property lookup
            // below needs it.
            if (newInstance == null)
                throw new InvalidDataException(String.Format("GetInstance() returned null value for '{0}'.", instanceUniqueIdentity));

            ArrayList fittingDataList = new ArrayList();
            // Shallow copy of the fitting list taken before replacement, so afterwards each
            // position can be checked for a newly created fitting block.
            ArrayList oldFittings = BodyFittings.Clone() as ArrayList;
            List<MemberInfo> newMemberInfos = new List<MemberInfo>();
            bool membersChanged = false;

            for (int i = 0; i < this.ConnectableHost.MemberInfos.Length; i++)
            {
                MemberInfo memberInfo = this.ConnectableHost.MemberInfos[i];

                if (memberInfo == null)
                    continue;

                // Non-property members are kept as they are; if there is no fitting block at that
                // position a null placeholder keeps fittingDataList in step with the member index.
                if (memberInfo.MemberType != MemberTypes.Property)
                {
                    // Keep non-property members and their links in place
                    fittingDataList.Add(i < BodyFittings.Count ?
                        SaveFittingLinkData(BodyFittings[i] as FittingBlock) : null);
                    newMemberInfos.Add(memberInfo);
                    continue;
                }

                PropertyInfo oldProperty = (PropertyInfo)memberInfo;
                PropertyInfo newProperty = Reflector.GetProperty(memberInfo.Name, newInstance);
                // Property missing on the new instance: newProperty is null and the old member
                // with its links is kept. Same name with another type: pending edits are reset and
                // no links are saved, since old links would not fit the new type.
                if (newProperty != null && oldProperty.PropertyType != newProperty.PropertyType)
                {
                    (BodyFittings[i] as EditableFittingBlock)?.ResetChanges();
                    fittingDataList.Add(null);
                    newMemberInfos.Add(newProperty);
                    membersChanged = true;
                }
                else
                {
                    // Save the fitting block's links
                    fittingDataList.Add(
                        SaveFittingLinkData(BodyFittings[i] as FittingBlock));
                    newMemberInfos.Add(memberInfo);
                }
            }

            // When no property type changed, the host and the fittings are left untouched and
            // nothing below runs.
            if (!membersChanged)
                return;

            this.ConnectableHost.ReplaceMemberInfos(
                newMemberInfos.ToArray());

            // Only positions whose fitting block is a new object and that have saved data get
            // their links rebuilt; unchanged fittings still carry their original links.
            for (int i = 0; i < BodyFittings.Count; i++)
            {
                if (oldFittings != null && BodyFittings[i] != oldFittings[i] && fittingDataList[i] != null)
                    RestoreFittingLinkData(BodyFittings[i] as FittingBlock, (FittingData)fittingDataList[i]);
            }
        }

        /// <summary>
        /// Checks that a dotted SubProperty path resolves on the instance's type, step by step. For
        /// "Address.City" it finds Address on the instance type, then City on Address's property
        /// type; any missing step, or an empty path, gives false.
        /// </summary>
        private bool HasMatchingSubProperty(IComponent instance)
        {
            if (string.IsNullOrWhiteSpace(this.ConnectableHost.SubProperty))
                return false;

            string[] properties = this.ConnectableHost.SubProperty.Split('.');

            Type type = instance.GetType();

            foreach (string subProperty in properties)
            {
                PropertyInfo property = Reflector.GetLowestProperty(type, subProperty);
                if (property == null)
                    return false;

                type = property.PropertyType;
            }

            return true;
        }

        /// <summary>
        /// Decides whether the instance offers the member a prototype describes. Events must exist
        /// and match. For properties, Matches is called even when no property was found. Methods
        /// try an exact signature lookup first, then the member service's overloads with a looser
        /// match.
        /// </summary>
        protected bool HasMatchingMember(MemberPrototype prototype, object instance)
        {
            MemberInfo memberInfo = null;

            if (prototype.MemberType == MemberTypes.Event)
            {
                memberInfo = Reflector.GetEvent(prototype.MemberName, instance);

                if (memberInfo != null)
                    return prototype.Matches(memberInfo, true);
            }
            else if (prototype.MemberType == MemberTypes.Property)
            {
                memberInfo = Reflector.GetProperty(prototype.MemberName, instance);
                return prototype.Matches(memberInfo, true);
            }
            else if (prototype.MemberType == MemberTypes.Method)
            {
                // Look for an obvious instance match first
                memberInfo = Reflector.GetMethod(prototype.MemberName, instance, prototype.Signature);

                if (memberInfo != null)
                    return true;

                // The member service is optional; without it, or without a member name, only the
                // exact signature lookup counts.
                IMemberService memberService = ServiceProvider.GetService<IMemberService>(false);

                if (memberService != null && !string.IsNullOrEmpty(prototype.MemberName))
                {
                    MethodInfo[] infos = memberService.GetMethod(prototype.MemberName, instance).ToArray();

                    // If not found above, walk members looking for a more fuzzy signature match (i.e. return type, and potentially named formats)
                    foreach (MethodInfo info in infos)
                    {
                        // Allow us to match the "target" instance type to the declaring (i.e. base) type
                        if (prototype.Matches(info, true))
                            return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Decides whether an existing member info can carry over to another instance: events need
        /// the same handler type, properties the same property type, and methods a found method
        /// with the same name whose signature matches.
        /// </summary>
        protected bool HasMatchingMember(MemberInfo memberInfo, object instance)
        {
            if (memberInfo.MemberType == MemberTypes.Event)
            {
                EventInfo oldEvent = (EventInfo)memberInfo;
                EventInfo newEvent = Reflector.GetEvent(memberInfo.Name, instance);

                if (newEvent != null &&
                    newEvent.EventHandlerType == oldEvent.EventHandlerType)
                    return true;
            }
            else if (memberInfo.MemberType == MemberTypes.Property)
            {
                PropertyInfo oldProperty = (PropertyInfo)memberInfo;
                PropertyInfo newProperty = Reflector.GetProperty(memberInfo.Name, instance);

                if (newProperty != null && newProperty.PropertyType == oldProperty.PropertyType)
                    return true;
            }
            else if (memberInfo.MemberType == MemberTypes.Method)
            {
                // sometimes overloads increments automatically. This is only valid when you have
                // the methods with different parameter. If the signiture is not matched, just
                // do name matching
                MethodInfo methodInfo = memberInfo as MethodInfo;
                MethodInfo instanceMethodInfo = Reflector.GetMethod(
                    memberInfo.Name, instance);
                if (instanceMethodInfo != null)
                {
                    MethodSignature methodSignature =
                        new MethodSignature(instanceMethodInfo);
                    return methodSignature.Matches(methodInfo);
                }
            }

            return false;
        }

        // overidden to clear the fitting lookup
        protected override void ClearFittings()
        {
            base.ClearFittings();

            mFittingFromFittingBlock.Clear();
        }

        /// <summary>
        /// Ends any shadow preview and restores the Normal style, then relayouts and reroutes every
        /// attached link, since a relayout can move the ports the links end on.
        /// </summary>
        protected virtual void ResetState()
        {
            mShadowAdding = false;
            mShadowReplacing = false;
            mShadowedInstanceId = ComponentIdentity.Empty;

            this.Style = DisplayStyle.Normal;

            this.Layout();

            // reset links
            foreach (IGoLink link in this.Links)
                ((GoLink)link).UpdateRoute();
        }

        protected virtual void OnInstanceReplaced()
        {
            InstanceReplaced?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnShadowReplacing()
        {
            ShadowReplacing?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Runs the error check and the label update on every call and returns true whenever the
        /// display style changed, as a style change can alter the block's size.
        /// </summary>
        protected override bool RefreshLayoutRequired()
        {
            DisplayStyle oldStyle = Style;

            // Update the display style as well as the label style
            // This call determines how the block shows up in the designer (normal, error, etc.)
            // Also now displays the status icon (error, info, etc.)
            this.UpdateDisplayStyle();
            this.UpdateLabelStyle();

            if (oldStyle != this.Style)
                return true;

            return base.RefreshLayoutRequired();
        }

        /// <summary>
        /// Works out the tooltip text and display style. Missing host, bad fittings, placeholder
        /// and deprecated return at once, in that order. Otherwise host validation, the base
        /// instance's error validator, task-list errors and unmatched prototypes all add to one
        /// message.
        /// </summary>
        protected void CheckErrors(out string errors, out DisplayStyle displayStyle)
        {
            // The error provider is looked up again on each call and kept for Dispose, which
            // removes the errors reported here.
            mErrorProvider = this.ServiceProvider.GetService<RaltaRix.Design.IDesignComponent>(false) as RaltaRix.Design.IDesignComponentErrorProvider;

            errors = string.Empty;

            if (ConnectableHost == null)
            {
                errors = "Cannot resolve connectable host.";
                // While mErrorReported is set, later calls still compute errors and styles but add
                // nothing more to the error provider.
                if (!mErrorReported)
                {
                    mErrorProvider?.AddComponentError(this, $"{errors} Connectable ID: {ConnectableUniqueId}.", "Invalid ID");
                }

                displayStyle = DisplayStyle.Error;
                mErrorReported = true;
                mHasError = true;
                return;
            }

            if (mBadFittings.Count > 0)
            {
                errors = "Block contains invalid fittings.";
                if (!mErrorReported)
                {
                    mErrorProvider?.AddComponentError(this, $"{errors} Connectable ID: {ConnectableUniqueId}.", "Invalid Fitting(s)");
                }

                displayStyle = DisplayStyle.Error;
                mErrorReported = true;
                mHasError = true;
                return;
            }

            if (ConnectableHost.IsPlaceholder)
            {
                // The wording depends on whether the placeholder already resolves to an instance:
                // without one the user is told to replace the block, with one the host name is
                // shown marked as a placeholder.
                errors = ConnectableHost.GetInstance(null) == null ? $"Replace this placeholder block{Environment.NewLine}with the appropriate component instance." : $"{this.ConnectableHost} (Placeholder){Environment.NewLine}Replace with a configured component";
                if (!mErrorReported)
                {
                    mErrorProvider?.AddComponentError(ConnectableUniqueId, errors, "Placeholder");
                }

                displayStyle = DisplayStyle.Placeholder;
                mErrorReported = true;
                mHasError = true;
                return;
            }

            if (ConnectableHost.IsDeprecated)
            {
                errors = $"{this.ConnectableHost} is deprecated";
                if (!mErrorReported)
                {
                    mErrorProvider?.AddComponentError(ConnectableUniqueId, errors, "Deprecated");
                }

                displayStyle = DisplayStyle.Deprecated;
                mErrorReported = true;
                mHasError = true;
                return;
            }

            // Host validation failures do not end the method: their text starts the message and
            // the other checks are still added to it.
            string statelessErrors;
            if (!RaltaRix.Automation.ConnectableHost.Validate(ConnectableHost, out statelessErrors))
            {
                // Show any connectable host errors first
                errors = statelessErrors;
                if (!mErrorReported)
                {
                    mErrorProvider?.AddComponentError(ConnectableUniqueId, statelessErrors, "Invalid Block");
                }
            }

            IComponent baseInstance = RaltaRix.Automation.ConnectableHost.GetBaseInstance(ConnectableHost, null);
            if (baseInstance != null)
            {
                IErrorValidator validator = ErrorValidatorHelper.CreateValidator(baseInstance);
                if (validator != null)
                {
                    string errorProviderErrors;
                    if (validator.HasError(ConnectableHost.MemberInfos, out errorProviderErrors))
                    {
                        // A validator that reports an error without text still yields a message,
                        // so the block is not shown as valid.
                        if (string.IsNullOrEmpty(errorProviderErrors))
                            errorProviderErrors += "Unknown error.";

                        errors += errorProviderErrors;
                        if (!mErrorReported)
                        {
                            mErrorProvider?.AddComponentError(ConnectableUniqueId, errorProviderErrors, "Invalid Block");
                        }
                    }
                }
            }

            // Task-list error messages for this instance are appended one per line.
            IComponentTaskService taskService = this.ConnectableHost.Site.GetService<RaltaRix.Design.IComponentTaskService>(false);

            if (taskService != null)
                foreach (ComponentTask task in taskService.GetTasks(TaskListCategory.Error, this.ConnectableHost.InstanceUniqueId))
                {
                    errors += Environment.NewLine + task.Message;
                    if (!mErrorReported)
                    {
                        mErrorProvider?.AddComponentError(ConnectableUniqueId, task.Message, "Invalid Block");
                    }
                }

            // Make sure all matching members jive
            foreach (MemberPrototype prototype in ConnectableHost.MemberPrototypes)
                if (prototype.MatchingMember == null)
                {
                    string error = $"Cannot find matching member for '{ConnectableHost.ComponentName}.{prototype.MemberName}' in Type '{ConnectableHost.InstanceTypeName}'. Part ID :{this.PartID}.";
                    errors += Environment.NewLine + error;
                    if (taskService != null)
                    {
                        taskService.AddTask(TaskListCategory.Error, ConnectableHost.Automator.UniqueId,
                            ConnectableHost.UniqueId, error, ComponentTaskTopic.AutomationValidation, AutomationValidator.OnTaskNavigation);
                    }
                    if (!mErrorReported)
                    {
                        mErrorProvider?.AddComponentError(ConnectableUniqueId, error, "Invalid Block");
                    }
                }

            // Any text gathered above means Error style with an "Error:" prefix; no text gives
            // Normal. No other style comes from this path.
            mHasError = !String.IsNullOrEmpty(errors);

            if (mHasError)
                errors = "Error:" + errors;

            displayStyle = mHasError ? DisplayStyle.Error : DisplayStyle.Normal;
            mErrorReported = true;
        }

        /// <summary>
        /// Previews adding members: the current members are saved in mCommitedMembers, the new ones
        /// are added to the host, and the shadow style is set. AddMembers commits the preview;
        /// CancelShadowAddMembers rolls it back.
        /// </summary>
        public void ShadowAddMembers(MemberInfo[] memberInfos)
        {
            if (mShadowAdding)
                return;

            if (!(ConnectableHost is IChangeableMembers))
                throw new InvalidCastException("This connectable host does not implement IChangeableMembers");

            IChangeableMembers changeableMembers =
                (ConnectableProperties)ConnectableHost;

            mCommitedMembers.Clear();
            mCommitedMembers.AddRange(changeableMembers.MemberInfos);

            changeableMembers.AddMembers(memberInfos);
            mShadowAdding = true;
            mShadowedInstanceId = ConnectableHost.InstanceUniqueId;
            this.Style = DisplayStyle.ShadowingInstance;

            Layout();
        }

        public void CancelShadowAddMembers()
        {
            if (!mShadowAdding)
                return;

            if (!(ConnectableHost is IChangeableMembers))
                throw new InvalidCastException("This connectable host does not implement IChangeableMembers");

            IChangeableMembers changeableMembers =
                (ConnectableProperties)ConnectableHost;

            // Restores the exact member list saved when the preview began, which drops every
            // member the preview added.
            MemberInfo[] infoMembers = new MemberInfo[mCommitedMembers.Count];
            mCommitedMembers.CopyTo(infoMembers);

            changeableMembers.ReplaceMembers(infoMembers);
            ResetState();
        }

        /// <summary>
        /// Only records the previewed instance; GetBestWidth reads mShadowedInstanceId to swap in
        /// that instance's name and the shadow style, and ReplaceInstance or
        /// CancelShadowReplaceInstance clears it through ResetState.
        /// </summary>
        public void ShadowReplaceInstance(ComponentIdentity instanceUniqueId)
        {
            if (mShadowReplacing)
                return;

            mShadowReplacing = true;
            mShadowedInstanceId = instanceUniqueId;

            Layout();
        }

        /// <summary>
        /// Commits added members; mShadowAdding is cleared first so the bold styling for
        /// uncommitted members stops with the relayout in ResetState.
        /// </summary>
        public void AddMembers(MemberInfo[] memberInfos)
        {
            if (!(ConnectableHost is IChangeableMembers))
                throw new InvalidCastException(
                    "This connectable host does not implement IChangeableMembers");

            mShadowAdding = false;

            //This implementation should be generic, but, for now,
            //we'll rely on the implementation of the Properties
            IChangeableMembers changeableMembers =
                (ConnectableProperties)ConnectableHost;

            changeableMembers.AddMembers(memberInfos);
            ResetState();
        }

        /// <summary>
        /// ResetState afterwards also ends any shadow preview and relayouts for the new member set.
        /// </summary>
        public void ReplaceMembers(MemberInfo[] memberInfos)
        {
            if (!(ConnectableHost is IChangeableMembers))
                throw new InvalidCastException(
                    "This connectable host does not implement IChangeableMembers");

            //This implementation should be generic, but, for now,
            //we'll rely on the implementation of the Properties
            IChangeableMembers changeableMembers =
                (ConnectableProperties)ConnectableHost;

            changeableMembers.ReplaceMembers(memberInfos);
            ResetState();
        }

        public void CancelShadowReplaceInstance()
        {
            if (!mShadowReplacing)
                return;

            ResetState();
        }

        /// <summary>
        /// Swaps the block's component instance inside one designer transaction. Declining the
        /// confirmation undoes the preview and returns false. On any exception the transaction is
        /// cancelled and the exception rethrown; otherwise the finally commits it.
        /// </summary>
        public virtual bool ReplaceInstance(ComponentIdentity instanceUniqueIdentity, bool showWarning)
        {
            if (instanceUniqueIdentity == null)
                throw new ArgumentNullException("instanceUniqueIdentity");

            if (showWarning)
            {
                // Ask the user first to confirm
                // Do NOT localize!
                string message
                    = "Do you want to replace '" + InstanceName + "' "
                    + "with '" + ComponentIndexService.GetName(instanceUniqueIdentity) + "'?";

                DialogResult result = ExtendedUIService.ShowMessage(
                    message, "Confirmation", MessageBoxButtons.YesNo);

                if (result == DialogResult.No)
                {
                    ResetState();
                    return false;
                }
            }

            // Both services are required; a missing one throws before any transaction is opened.
            IComponentChangeService componentChangeService =
                Site.GetService(typeof(IComponentChangeService)) as IComponentChangeService;

            if (componentChangeService == null)
                throw new ServiceNotAvailableException(
                    typeof(IComponentChangeService));

            IDesignerHost designerHost =
                Site.GetService(typeof(IDesignerHost)) as IDesignerHost;

            if (designerHost == null)
                throw new ServiceNotAvailableException(typeof(IDesignerHost));

            DesignerTransaction transaction =
                designerHost.CreateTransaction("Replace Block Component");

            try
            {
                // Changing events for the block, its host and every attached link come before the
                // change and Changed events after, so change-service listeners see all of them as
                // modified in this transaction.
                componentChangeService.OnComponentChanging(this, null);
                componentChangeService.OnComponentChanging(
                    ConnectableHost, null);

                SendLinkChangedEvents(this, componentChangeService);

                InternalReplaceInstance(instanceUniqueIdentity);

                componentChangeService.OnComponentChanged(this, null, null, null);
                componentChangeService.OnComponentChanged(ConnectableHost, null, null, null);
            }
            catch
            {
                if (transaction != null)
                {
                    transaction.Cancel();
                    // Set to null so the finally block does not commit a transaction that was just
                    // cancelled.
                    transaction = null;
                }

                throw;
            }
            finally
            {
                if (transaction != null)
                    transaction.Commit();
            }
            return true;
        }

        /// <summary>
        /// Order matters: the new id must be on the host before key infos and members are
        /// regenerated; keys refresh before downstream propagation; the document id map is updated
        /// with the saved old id; child placeholders are replaced only at the end.
        /// </summary>
        private void InternalReplaceInstance(ComponentIdentity instanceUniqueIdentity)
        {
            var oldInstanceId = ConnectableHost.InstanceUniqueId;
            var oldIsPlaceholder = ConnectableHost.IsPlaceholder;

            ConnectableHost.InstanceUniqueId = instanceUniqueIdentity;
            ConnectableHost.IsNonInstantiatedPlaceholder = false;

            // Refresh/Genrate the key infos of the new instance : attached to connectableHost
            RaltaRix.Automation.ConnectableHost.GenerateKeyInfos(this.ConnectableHost);

            // If we have no members we need to restore the
            // intial member
            if (ConnectableHost.MemberInfo == null)
                ConnectableHost.Restore(null);

            ReplaceMembersInfo(instanceUniqueIdentity);

            mKeyFittingBlock.RefreshKeyContexts();
            mKeyFittingBlock.RefreshKeysToShow();

            // Update downstream keys to be sure we pick up any overriddes
            // from connected blocks.
            BlockKeyController.UpdateKeysDownstream(this);

            // Establish new IDs
            AutomationDocument automationDocument = Document as AutomationDocument;
            automationDocument.UpdateBlockInstanceId(this, oldInstanceId, ConnectableHost.InstanceUniqueId);

            mShadowReplacing = false;

            // Force the parent block to recalculate its size
            // and sync up connections
            Resync();

            // Reset the state to normal display style
            ResetState();

            // Init the image of this block
            InitImages();
            OnInstanceReplaced();
            if (oldIsPlaceholder)
            {
                ReplaceChildPlaceholderInstances(instanceUniqueIdentity);
            }
        }

        /// <summary>
        /// After a placeholder is replaced, every placeholder block whose host's parent is this
        /// host gets the same instance without a prompt. Each of these was itself a placeholder, so
        /// its own replacement handles its own children in turn.
        /// </summary>
        private void ReplaceChildPlaceholderInstances(ComponentIdentity instanceUniqueIdentity)
        {
            if (!(Document is AutomationDocument automationDocument))
            {
                return;
            }

            ComponentIdentity hostUniqueId = ConnectableHost.UniqueId;
            if (ComponentIdentity.IsNullOrEmpty(hostUniqueId))
            {
                return;
            }

            // ToArray takes a fixed list before any replacement runs, so changing those blocks
            // cannot disturb the query while it is being enumerated.
            var childBlocks = automationDocument.GetBlocks()
                .OfType<ConnectionBlock>()
                .Where(b =>
                    b != this &&
                    b.ConnectableHost != null &&
                    b.ConnectableHost.IsPlaceholder &&
                    b.ConnectableHost.ParentUniqueId == hostUniqueId)
                .ToArray();

            Diagnostic.TraceVerbose(
                TraceCategory.AUTOMATION,
                $"Replacing {childBlocks.Length} child placeholder block(s) of '{ConnectableHost}' with instance '{instanceUniqueIdentity}'.");

            foreach (ConnectionBlock childBlock in childBlocks)
            {
                childBlock.ReplaceInstance(instanceUniqueIdentity, false);
            }
        }

        /// <summary>
        /// False when the id is the current instance, when it does not resolve, or when the host's
        /// type is not marked replaceable. Otherwise true as soon as one prototype matches the new
        /// instance or, for sub-property hosts, the dotted path resolves.
        /// </summary>
        public virtual bool CanReplaceInstance(
            ComponentIdentity instanceUniqueId)
        {
            if (instanceUniqueId == null)
                throw new ArgumentNullException("instanceUniqueId");

            if (instanceUniqueId == ConnectableHost.InstanceUniqueId)
                return false;

            IComponent instance = ComponentIndexService.GetInstance(
                instanceUniqueId);

            // In Debug mode we could get null instance
            // if control reference is getting replaced
            if (instance == null)
                return false;

            ReplacableAttribute replacableAttribute =
                HierarchyHelper.GetSingleAttribute(ConnectableHost.GetType(),
                typeof(ReplacableAttribute), true) as ReplacableAttribute;

            if (replacableAttribute == null || !replacableAttribute.IsReplacable)
                return false;

            foreach (MemberPrototype prototype in ConnectableHost.MemberPrototypes)
            {
                if (HasMatchingMember(prototype, instance))
                    return true;

                // The sub-property check runs inside the prototype loop, so a host with no
                // prototypes is never found replaceable.
                if (ConnectableHost.UsesSubProperty)
                    if (HasMatchingSubProperty(instance))
                        return true;
            }

            return false;
        }

        /// <summary>
        /// Sets the upstream key ids shown by the key fitting block from a table that maps key ids
        /// to the objects that supply them.
        /// </summary>
        public void UpdateUpstreamKeys(Hashtable upstreamKeyList)
        {
            bool containsTooManyConnectors = false;
            int conectionCount = 0;

            // Counts incoming execution links only and stops at the second; with two or more
            // execution inputs the block gets no upstream keys, so no key fittings are shown.
            foreach (IGoLink goLink in this.SourceLinks)
            {
                AutomationLink link = (AutomationLink)goLink;
                if (link.ExecutionLink)
                    conectionCount++;

                // Use a flag to minimize enumeration
                if (conectionCount > 1)
                {
                    containsTooManyConnectors = true;
                    break;
                }
            }

            ComponentIdentity[] upstreamKeyedIds;
            // Do not set upstream keys if there are multiple inputs since I do not want the
            // the key fittings to display.
            if (containsTooManyConnectors)
            {
                upstreamKeyedIds = new ComponentIdentity[0];
            }
            else
            {
                ArrayList upstreamKeyedIdList = new ArrayList();

                foreach (ComponentIdentity id in upstreamKeyList.Keys)
                {
                    // Ignore keys from self so that download key blocks don't show
                    object orgObject = upstreamKeyList[id];
                    if (orgObject != this)
                        upstreamKeyedIdList.Add(id);
                }

                upstreamKeyedIds = (ComponentIdentity[])upstreamKeyedIdList.ToArray(
                    typeof(RaltaRix.Design.ComponentIdentity));
            }

            mKeyFittingBlock.ChangeUpstreamIds(upstreamKeyedIds);
        }

        /// <summary>
        /// Computes the preferred width and, as a side effect, sets the header label text and
        /// tooltip, refreshes or shadows the display style and may raise ShadowReplacing; the
        /// result is the widest of header, design component label and fittings, plus 3.
        /// </summary>
        public override float GetBestWidth()
        {
            float originalLabelWidth;
            float labelWidth;
            float imageWidth;
            float totalWidth;
            // Find the width to be used to size the block
            if (ConnectableHost != null)
            {
                // Only include custom names for top level blocks
                if (ConnectableHost.ParentConnectableHost == null)
                {
                    string name = this.InstanceName;

                    // Check for display names.  This allows us to name keyless equivalents (such as AddDays) to known product names (such as AddDateTimeDays)
                    Type type = ConnectableHost.InstanceType;
                    AutomationDisplayNameAttribute attrib = type?.GetCustomAttribute<AutomationDisplayNameAttribute>(false);
                    if (attrib != null)
                    {
                        name = attrib.DisplayName;
                    }
                    // This is a temporary mechanism to display the people-friendly naming convention associated with services
                    else if (name != null &&
                        this.ConnectableHost.IsHostingService() &&
                        this.ConnectableHost.IsValid &&
                        !this.ConnectableHost.IsPlaceholder &&
                        !this.ConnectableHost.IsDeprecated)
                    {
                        // Do NOT localize!
                        const string serviceStr = "Service";
                        const string legacyStr = "Legacy";
                        if (type != null && type.IsInterface && type.Name == name)
                        {
                            // Remove leading I
                            name = name.Substring(1);
                        }
                        // Remove trailing Service
                        if (name.EndsWith(serviceStr, StringComparison.OrdinalIgnoreCase))
                        {
                            name = name.Substring(0, name.Length - serviceStr.Length);
                        }
                        // Remove leading Legacy
                        if (name.StartsWith(legacyStr, StringComparison.OrdinalIgnoreCase))
                        {
                            name = name.Substring(legacyStr.Length, name.Length - legacyStr.Length);
                        }
                    }
                    mLabel.SetText(name, false);
                    mLabel.ToolTip = null;
                }
                else
                {
                    string instanceName = this.InstanceName;
                    if (!string.IsNullOrEmpty(instanceName))
                    {
                        // Split on the . since class names can be delimited
                        string[] values = instanceName.Split('.');
                        if (values.Length > 1)
                        {
                            mLabel.SetText(values[0] + "..." +
                                values[values.Length - 1], false);
                            mLabel.ToolTip = instanceName;
                        }
                    }
                }
            }

            // The normal label width is kept so a shadow name shorter than the real name does not
            // make the block narrower.
            originalLabelWidth = labelWidth = mLabel.Width;

            if (this.mShadowedInstanceId != ComponentIdentity.Empty)
            {
                this.Style = DisplayStyle.ShadowingInstance;
                mLabel.SetText(ComponentIndexService.GetName(
                    this.mShadowedInstanceId), false);

                OnShadowReplacing();

                if (mLabel.Width > originalLabelWidth)
                    labelWidth = mLabel.Width;
            }
            else
                this.UpdateDisplayStyle();

            // Example: image 16, label 80, column 10, border 1 and padding 4 give 16 + 80 + 10 + 2
            // + 8 = 116; an error adds one more padding for 120, and with no wider fitting the
            // method returns 123.
            imageWidth = Image == null ? ColumnWidth : Image.Width;

            totalWidth = imageWidth + labelWidth + ColumnWidth
                + BorderWidth * 2 + this.mAutomationThemeService.GeneralPadding * 2;

            if (mHasError)
                totalWidth += mAutomationThemeService.GeneralPadding;

            if (ShowDesignCompName && DesignComponent != null)
            {
                this.DesignCompLabel.Text = DesignComponent.Name;
                float designCompTextWidth = ColumnWidth + this.DesignCompLabel.Width + ColumnWidth + BorderWidth * 2 + this.mAutomationThemeService.GeneralPadding * 2;
                if (designCompTextWidth > totalWidth)
                    totalWidth = designCompTextWidth;
            }
            foreach (FittingBlock fittingBlock in HeaderFittings)
            {
                float fittingBlockWidth = fittingBlock.GetBestWidth() + BorderWidth * 2;
                if (fittingBlockWidth > totalWidth)
                    totalWidth = fittingBlockWidth;
            }
            if (mKeyFittingBlock != null &&
                mKeyFittingBlock.VisibleKeyCount > 0)
            {
                float fittingBlockWidth = mKeyFittingBlock.GetBestWidth() + BorderWidth * 2;
                if (fittingBlockWidth > totalWidth)
                    totalWidth = fittingBlockWidth;
            }
            if (mExceptionFittingBlock != null)
            {
                float fittingBlockWidth = mExceptionFittingBlock.GetBestWidth() + BorderWidth * 2;
                if (fittingBlockWidth > totalWidth)
                    totalWidth = fittingBlockWidth;
            }
            // Body fittings count only when the block is expanded; header, key and exception
            // fittings count in both states.
            if (!Collapsed)
            {
                // Check to see if width needs adjustment for any fittings
                foreach (FittingBlock fittingBlock in this.BodyFittings)
                {
                    float fittingBlockWidth = fittingBlock.GetBestWidth() + BorderWidth * 2;

                    if (fittingBlockWidth > totalWidth)
                        totalWidth = fittingBlockWidth;
                }
            }
            return totalWidth + 3;// Pad it a little
        }

        /// <summary>
        /// Keys are shown only when the host has a context, the helper service allows keys, at
        /// least one key is visible, and the block will execute.
        /// </summary>
        private bool ShouldShowKeys()
        {
            if (ConnectableHost.Contextless ||
                !ConnectableHelperService.AllowShowKeys(ConnectableHost))
                return false;

            // We display the keys only if will execute
            if (mKeyFittingBlock != null && mKeyFittingBlock.VisibleKeyCount > 0)
            {
                if (this.WillExecute)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// The error text becomes the info image's tooltip; the style is set through the Style
        /// property, so UpdateStyle runs only when it changed.
        /// </summary>
        private void UpdateDisplayStyle()
        {
            string hoverHelp;
            DisplayStyle displayStyle;

            this.CheckErrors(out hoverHelp, out displayStyle);

            mBlockInfoImage.ToolTip = hoverHelp;
            Style = displayStyle;
        }

        // Add the key fitting to the display list
        protected override float GetCustomFittingsHeight(float width)
        {
            bool showKeys = ShouldShowKeys();

            float height = 0;
            if (showKeys)
            {
                Add(mKeyFittingBlock);
                mKeyFittingBlock.Layout(width);
                height += mKeyFittingBlock.Height;
            }
            else if (mKeyFittingBlock != null)
            {
                Remove(mKeyFittingBlock);
            }

            if (mExceptionFittingBlock != null)
            {
                mExceptionFittingBlock.Layout(width);
                height += mExceptionFittingBlock.Height;
            }

            return height;
        }

        // Set fitting font styles
        protected override void ApplyFittingCustomStyling(FittingBlock fitting)
        {
            // If we are in the 'ShadowMode', show the 'new' member ** in bold **
            if (mShadowAdding)
            {
                bool commitedMember = false;
                if (mCommitedMembers.Contains(fitting.Fitting.InMember))
                    commitedMember = true;
                else if (mCommitedMembers.Contains(fitting.Fitting.OutMember))
                    commitedMember = true;

                if (!commitedMember)
                    fitting.Font = new Font(fitting.Font, FontStyle.Bold);
            }
        }

        /// <summary>
        /// Places the key fitting right under the header fittings, moves top below it and records
        /// it as the last fitting; its bottom corners are squared because more content follows it.
        /// </summary>
        protected override void LayoutCustomHeaderFittings(float width, ref float top, ref BaseBlock lastFitting)
        {
            // Position the key fitting
            if (mKeyFittingBlock == null)
                return;

            bool showKeys = ShouldShowKeys();

            if (!showKeys)
            {
                Remove(mKeyFittingBlock);
                return;
            }

            Add(mKeyFittingBlock);
            mKeyFittingBlock.Layout(width);
            mKeyFittingBlock.Top = top;
            mKeyFittingBlock.Left = mRect.Left + BorderWidth;
            top = mKeyFittingBlock.Bottom;
            lastFitting = mKeyFittingBlock;
            mKeyFittingBlock.BottomLeftCorner = false;
            mKeyFittingBlock.BottomRightCorner = false;
        }

        /// <summary>
        /// Places the exception fitting one vertical padding below the current top and records it
        /// as the last fitting.
        /// </summary>
        protected override void LayoutCustomBodyFittings(float width, ref float top, ref BaseBlock lastFitting)
        {
            if (mExceptionFittingBlock == null)
                return;

            mExceptionFittingBlock.Top = top + this.mAutomationThemeService.FittingVerticalPadding;
            mExceptionFittingBlock.Left = mRect.Left + BorderWidth;
            mExceptionFittingBlock.Layout(width);
            lastFitting = mExceptionFittingBlock;
            mExceptionFittingBlock.BottomLeftCorner = false;
            mExceptionFittingBlock.BottomRightCorner = false;
        }

        /// <summary>
        /// Ports are compared with Equals against this block's own port list; ports of child
        /// fittings are not in that list.
        /// </summary>
        private bool ContainsPort(ConnectionPort port)
        {
            foreach (IGoPort existingPort in this.Ports)
            {
                ConnectionPort existingConnectionPort = existingPort as ConnectionPort;

                if (existingConnectionPort != null &&
                    existingConnectionPort.Equals(port))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Resyncs only when one end of the broken link is a port directly on this block, so
        /// disconnections elsewhere cost nothing here.
        /// </summary>
        protected override void OnPortDisconnected(AutomationLink link, ConnectionPort port, ConnectionPort otherPort, ConnectionPort connectingToPort)
        {
            if (ContainsPort(port) || ContainsPort(otherPort))
                Resync();
        }

        /// <summary>
        /// Used by ShadowReplaceInstance
        /// </summary>
        /// <see cref="ConnectionBlock.ShadowReplaceInstance" />
        /// <see cref="ConnectionBlock.ShadowAddMembers" />
        /// <param name="node"></param>
        /// <param name="componentChangeService"></param>
        public static void SendLinkChangedEvents(
            IGoNode node, IComponentChangeService componentChangeService)
        {
            foreach (IGoLink link in node.Links)
            {
                AutomationLink autoLink = (AutomationLink)link;

                componentChangeService.OnComponentChanging(autoLink, null);
                componentChangeService.OnComponentChanged(
                    autoLink, null, null, null);
            }
        }

        //Returns the text's width, using the specified font
        public static float GetTextWidth(string text, Font font)
        {
			return TextRenderer.MeasureText(text, font).Width;
		}


        // Returns a string that fits inside the specified width.
        // The passed in string is shortened until it fits, in which case
        // "..." is appended.  Any bullets or carriage returns are elided.
        // If the text is empty, then "..." is returned.
        public static string GetFittingText(string text, Font font, float width, int crIndex)
        {
            // Example: when "Send mail" already fits it is returned as is, or with crIndex 4 as
            // "Send...". When it does not fit, text longer than 80 characters is cut to 80, then
            // one character at a time is removed until the text plus "..." fits.
            const string ELLIPSIS = "...";
            const int MAX_TEXT_LENGTH = 80;

            float textWidth = GetTextWidth(text, font);

            if (textWidth <= width)
            {
                if (crIndex != -1)
                {
                    // Chop the string up to just before the first character
                    // of the delimiter
                    return text.Substring(0, crIndex) + ELLIPSIS;
                }
                else
                {
                    return text;
                }
            }

            // Chop the string first to MAX_TEXT_LENGTH chars
            if (text.Length > MAX_TEXT_LENGTH)
                text = text.Substring(0, MAX_TEXT_LENGTH);

            // Chop the text one character at a time until it fits
            while (text.Length > 0)
            {
                textWidth = GetTextWidth(text + ELLIPSIS, font);

                if (textWidth > width)
                    text = text.Substring(0, text.Length - 1);
                else
                    break;
            }
            return text + ELLIPSIS;
        }

        /// <summary>
        /// Builds an element holding its value in a Value attribute; a null value is written as an
        /// empty string, so the attribute is always present.
        /// </summary>
        public static XmlElement CreateSimpleElement(XmlDocument document,
            string simpleName, object simpleValue)
        {
            XmlElement simpleElement = document.CreateElement(simpleName);

            XmlAttribute valueAttribute =
                document.CreateAttribute("Value");

            if (simpleValue == null)
                simpleValue = string.Empty;

            valueAttribute.InnerText = simpleValue.ToString();

            simpleElement.Attributes.Append(valueAttribute);

            return simpleElement;
        }

        /// <summary>
        /// Records the block type's full name in a "type" attribute; all three arguments are
        /// required.
        /// </summary>
        public static void AddBlockTypeAttribute(XmlDocument document,
            XmlElement blockElement, Type blockType)
        {
            if (document == null)
                throw new ArgumentNullException("document");

            if (blockElement == null)
                throw new ArgumentNullException("blockElement");

            if (blockType == null)
                throw new ArgumentNullException("blockType");

            XmlAttribute typeAttribute = document.CreateAttribute("type");

            typeAttribute.Value = blockType.FullName;

            blockElement.Attributes.Append(typeAttribute);
        }

        /// <summary>
        /// Port lookup falls through three places: the base fittings, then the key fitting block,
        /// then the exception fitting's out port, which is returned only for the member name
        /// "ExceptionThrown".
        /// </summary>
        public override IConnectionPort GetPort(string memberName, MemberTypes memberType,
                                                bool inPort, ComponentIdentity memberComponentId)
        {
            // Search for the port in the child(s) key fitting block
            IConnectionPort port = base.GetPort(memberName, memberType, inPort, memberComponentId);

            if (port == null && mKeyFittingBlock != null)
                port = mKeyFittingBlock.GetPort(memberName, memberType, inPort);

            if (port == null && mExceptionFittingBlock != null && memberName == "ExceptionThrown")
                port = mExceptionFittingBlock.OutPort;

            return port;
        }

        /// <summary>
        /// This method will use our ConnectableHost to figure
        /// out the best position, fittings, name, size, icon, etc..
        /// </summary>
        public override void Initialize(IConnectableHost connectableHost,
                                        System.IServiceProvider serviceProvider, bool initialCreate)
        {
            base.Initialize(connectableHost, serviceProvider, initialCreate);

            // The three service handlers attached here are the ones Dispose detaches; adding a
            // subscription without its removal keeps the block alive.
            mMemberChangeService = serviceProvider.GetService<RaltaRix.DynamicMembers.IMemberChangeService>(true);
            mMemberChangeService.MemberChanged += new EventHandler<MemberChangedEventArgs>(MemberChangeService_MemberChanged);
            mGlobalCompChangeService = serviceProvider.GetService<Torrovio.RaltaRix.Design.IGlobalComponentChangeService>(true);
            mGlobalCompChangeService.ComponentChanged += new ComponentChangedEventHandler(CompChangeService_ComponentChanged);
            mInstanceTypeChangedService = serviceProvider.GetService<Torrovio.RaltaRix.Services.IInstanceTypeChangedService>(true);
            mInstanceTypeChangedService.InstanceTypeChanged += new EventHandler<InstanceTypeChangedArgs>(InstanceTypeChangedService_InstanceTypeChanged);
            mAutomationUiBridgeService = (ServiceProvider.GetService(typeof(RaltaRix.Design.IAutomationUIBridge)) as RaltaRix.Design.IAutomationUIBridge);
            this.mAutomationDesigner = this.ServiceProvider.GetService<RaltaRix.Automation.Design.Services.IAutomationDesigner>(true);
            this.mAutomationDebuggerInfoService = this.ServiceProvider.GetService<RaltaRix.Automation.Design.Debugging.IAutomationDebuggerInfoService>(true);

            // Ids no longer in the base instance's clone context list are removed from both saved
            // lists, counting down so RemoveAt does not skip entries.
            List<ComponentIdentity> upstreamKeyedIdList = new List<ComponentIdentity>(HierarchyHelper.GetCloneContextIdList(RaltaRix.Automation.ConnectableHost.GetBaseInstance(ConnectableHost, null)));
            for (int i = mUpstreamKeyedIdList.Count - 1; i >= 0; i--)
            {
                if (!upstreamKeyedIdList.Contains((ComponentIdentity)this.mUpstreamKeyedIdList[i]))
                {
                    mUpstreamKeyedIdList.RemoveAt(i);
                }
            }

            for (int i = this.mOverriddenKeyIds.Count - 1; i >= 0; i--)
            {
                if (!upstreamKeyedIdList.Contains(this.mOverriddenKeyIds[i]))
                {
                    mOverriddenKeyIds.RemoveAt(i);
                }
            }
            ComponentIdentity[] upstreamKeyIds = (ComponentIdentity[])mUpstreamKeyedIdList.ToArray(
                            typeof(RaltaRix.Design.ComponentIdentity));
            this.mKeyFittingBlock = new KeyFittingBlock(upstreamKeyIds, this);

            // Saved overrides and exception handling are applied only when the block is being
            // restored; a newly created block starts with no overrides and no exception fitting.
            if (!initialCreate)
            {
                // Apply overrides but only from deserialization
                foreach (ComponentIdentity id in mOverriddenKeyIds)
                    mKeyFittingBlock.OverrideKey(id);

                if (ConnectableHost.ExceptionsHandled)
                {
                    AddExceptionFiting();
                }
            }

            // Is this block collapsed?
            if (Collapsed)
                Collapse();
            else
                Layout();
        }

        /// <summary>
        /// Searches expandable fittings whose out port member name equals parentMemberName exactly
        /// and returns the first decision port found for the value, or null.
        /// </summary>
        public DecisionEventPort GetDecisionPort(string parentMemberName, string decisionValue)
        {
            DecisionEventPort port = null;

            foreach (FittingBlock fitting in this.Fittings)
            {
                if (fitting.Expandable && fitting.OutPort != null &&
                    string.Compare(fitting.OutPort.MemberInfo.Name, parentMemberName) == 0)
                {
                    port = fitting.GetDecisionPort(decisionValue);

                    if (port != null)
                        break;
                }
            }
            return port;
        }

        /// <summary>
        /// Serializes our ConnectableHost to an XML fragment
        /// </summary>
        /// <param name="document">The root XML document containing this fragment</param>
        /// <param name="name">The node name</param>
        /// <param name="serviceProvider">The ServiceProvider, used to resolve services when attempting to resolve our ConnectableHost's Instance</param>
        /// <returns>Our serialized ConnectableHost as a child of name</returns>
        public override XmlElement Serialize(XmlDocument document, string name, IServiceProvider serviceProvider)
        {
            // Serialize base here
            XmlElement blockElement = base.Serialize(document, name, serviceProvider);

            if (blockElement == null)
                return null;

            if (mKeyFittingBlock != null &&
                mKeyFittingBlock.UpstreamKeyIds.Length > 0)
            {
                XmlElement upstreamKeyedIdsElement =
                    document.CreateElement(UPSTREAM_KEYED_IDS);

                blockElement.AppendChild(upstreamKeyedIdsElement);

                foreach (ComponentIdentity id in mKeyFittingBlock.UpstreamKeyIds)
                    upstreamKeyedIdsElement.AppendChild(
                        CreateSimpleElement(document, UPSTREAM_KEY_ID, id.ToString())
                        );
            }

            XmlElement overrideElement = document.CreateElement(OVERRIDDEN_IDS);
            blockElement.AppendChild(overrideElement);
            foreach (ComponentIdentity id in mKeyFittingBlock.OverridenIds)
                overrideElement.AppendChild(
                    CreateSimpleElement(document, KEY_CONTEXT_ID, id.ToString())
                    );

            return blockElement;
        }

        /// <summary>
        /// Deserializes this ConnectionBlock and its child nodes from an XML document
        /// </summary>
        /// <param name="navigator"></param>
        /// <param name="serviceProvider"></param>
        public override void Deserialize(XPathNavigator navigator, IServiceProvider serviceProvider)
        {
            base.Deserialize(navigator, serviceProvider);

            string idString;

            XPathNavigator idListNode = SerializationHelper.SelectSingleNavigator(
                navigator, OVERRIDDEN_IDS);

            if (idListNode != null)
            {
                mOverriddenKeyIds.Clear();

                // MoveToFirstChild moves this navigator onto the first child, and MoveToNext walks
                // the siblings until none is left.
                if (idListNode.HasChildren != false)
                {
                    idListNode.MoveToFirstChild();
                    do
                    {
                        idString = SerializationHelper.GetAttributeValue(
                            idListNode, "Value", null);

                        if (idString != null)
                            this.mOverriddenKeyIds.Add(new ComponentIdentity(idString));
                    }
                    while (idListNode.MoveToNext());
                }
            }

            idListNode = SerializationHelper.SelectSingleNavigator(navigator,
                UPSTREAM_KEYED_IDS);

            mUpstreamKeyedIdList.Clear();

            if (idListNode != null && idListNode.HasChildren != false)
            {
                idListNode.MoveToFirstChild();
                do
                {
                    idString = SerializationHelper.GetAttributeValue(idListNode,
                        "Value", null);

                    if (idString != null)
                        mUpstreamKeyedIdList.Add(new ComponentIdentity(idString));
                }
                while (idListNode.MoveToNext());
            }
        }

        /// <summary>
        /// After base styling, applies the colors for a non-Normal style. Error, Warning,
        /// Deprecated and Placeholder also restyle every fitting; ShadowingInstance changes only
        /// the border and makes the label bold and underlined.
        /// </summary>
        public override void UpdateStyle()
        {
            base.UpdateStyle();

            if (mDisplayStyle == DisplayStyle.Normal)
                return;

            bool fittingsColored = false;

            switch (mDisplayStyle)
            {
                case DisplayStyle.Error:
                    // Set the header color to red
                    this.HeaderColor = mAutomationThemeService.ErrorBackgroundColor;
                    this.HeaderTitleTextColor = mAutomationThemeService.ErrorTextColor;
                    this.HeaderSubTextColor = mAutomationThemeService.ErrorTextColor;
                    this.BorderDashStyle = mAutomationThemeService.AlternativeBlockBorderDashStyle;
                    this.BorderColor = mAutomationThemeService.ErrorBlockBorderColor;
                    this.TopAccentColor = mAutomationThemeService.ErrorBlockTopColor;
                    this.BorderWidth = mAutomationThemeService.AlternativeBlockBorderWidth;
                    fittingsColored = true;
                    break;

                case DisplayStyle.Warning:
                    // Set the header color to yellow
                    this.HeaderColor = mAutomationThemeService.OutofScopeBackgroundColor;
                    fittingsColored = true;
                    break;

                case DisplayStyle.ShadowingInstance:
                    this.BorderColor = mAutomationThemeService.ShadowBlockBorderColor;
                    this.BorderWidth = mAutomationThemeService.ShadowBlockBorderWidth;
                    this.BorderDashStyle = mAutomationThemeService.ShadowBlockBorderDashStyle;
                    if (Label != null)
                    {
                        Label.Font = new System.Drawing.Font(Label.Font, System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Underline);
                    }
                    break;

                case DisplayStyle.Deprecated:
                    this.HeaderColor = mAutomationThemeService.DeprecatedHeaderColor;
                    this.HeaderTitleTextColor = mAutomationThemeService.DeprecatedHeaderTitleTextColor;
                    this.HeaderSubTextColor = mAutomationThemeService.DeprecatedHeaderSubTextColor;
                    this.BorderDashStyle = mAutomationThemeService.AlternativeBlockBorderDashStyle;
                    this.BorderColor = mAutomationThemeService.DeprecatedBlockBorderColor;
                    this.TopAccentColor = mAutomationThemeService.DeprecatedBlockTopColor;
                    this.BorderWidth = mAutomationThemeService.AlternativeBlockBorderWidth;
                    fittingsColored = true;
                    break;

                case DisplayStyle.Placeholder:
                    this.HeaderColor = mAutomationThemeService.PlaceholderHeaderColor;
                    this.HeaderTitleTextColor = mAutomationThemeService.PlaceholderHeaderTitleTextColor;
                    this.HeaderSubTextColor = mAutomationThemeService.PlaceholderHeaderSubTextColor;
                    this.BorderDashStyle = mAutomationThemeService.AlternativeBlockBorderDashStyle;
                    this.BorderColor = mAutomationThemeService.PlaceholderBlockBorderColor;
                    this.TopAccentColor = mAutomationThemeService.PlaceholderBlockTopColor;
                    this.BorderWidth = mAutomationThemeService.AlternativeBlockBorderWidth;
                    fittingsColored = true;
                    break;
            }

            // Set the main color to this color too so we don't
            // get odd looking dips
            this.BackColor = HeaderColor;

            if (Label != null)
                this.Label.TextColor = HeaderTitleTextColor;

            if (fittingsColored)
                Fittings.ForEach<FittingBlock>(fitting => { fitting.UpdateStyle(); });
        }

        /// <summary>
        /// Builds the block's context menu from independent sections: debugging, key handling,
        /// usages and properties, opening the container, disconnect and replace, and debug editors.
        /// Returns null when no item was added, so no empty menu is shown.
        /// </summary>
        public virtual GoContextMenuStrip GetMenu(AutomationDesignerControl view)
        {
            GoContextMenuStrip menu = new GoContextMenuStrip(view);

            // run to here
            if (view.IsDebuggerActive())
            {
                // Running to a block needs at least one link.
                if (this.Links.Count > 0)
                {
                    menu.Add(new ToolStripMenuItem("Run to here", null, new EventHandler(RunToHere_Click)) { Enabled = true });
                }
            }

            ToolStripMenuItem handleKeyExceptionMenu = null;

            // The key handling commands
            if (!ConnectableHost.Contextless && mKeyFittingBlock != null)
            {
                if (mKeyFittingBlock.VisibleKeyCount > 0)
                {
                    if (menu.Items.Count > 0)
                        menu.Add(new GoToolStripSeparator());

                    // The same item toggles exception handling, and its text reflects the current
                    // ExceptionsHandled state.
                    if (ConnectableHost.ExceptionsHandled)
                        handleKeyExceptionMenu = menu.Add("Do not handle KeyNotFoundException", null);
                    else
                        handleKeyExceptionMenu = menu.Add("Handle KeyNotFoundException", null);

                    handleKeyExceptionMenu.Click += new EventHandler(HandleKeyNotFound_Click);
                }

                if (mKeyFittingBlock.UpstreamKeyIds.Length > 0)
                {
                    // No separator is added when the key exception item was added, because that
                    // item already came after one, nor after a trailing separator.
                    if (menu.Items.Count > 0 && handleKeyExceptionMenu == null && !(menu.Items[menu.Items.Count - 1] is GoToolStripSeparator))
                        menu.Add(new GoToolStripSeparator());

                    ToolStripMenuItem overrideContextMenu = menu.Add("Override Key", null);

                    foreach (ComponentIdentity id in mKeyFittingBlock.UpstreamKeyIds)
                    {
                        IComponent upstreamComponent = ComponentIndexService.GetInstance(id);

                        // Only cloneable roots are overridable (e.g. users, control references, anything wider than block scaoe)
                        // find bit per: TFS # 97
                        if ((upstreamComponent != null) && HierarchyHelper.IsCloneableRoot(upstreamComponent) && !mKeyFittingBlock.IsOverriden(id))
                        {
                            IComponent upstreamInstance = ComponentIndexService.GetInstance(id);

                            if (upstreamInstance == null)
                            {
                                throw new NullReferenceException(
                                    "Could not find component instance for CloneContextId: " + id);
                            }

                            handleKeyExceptionMenu = new ToolStripMenuItem();

                            menu.Add(handleKeyExceptionMenu);

                            handleKeyExceptionMenu.Text = "For " + upstreamInstance.Site.Name;
                            handleKeyExceptionMenu.Tag = id;
                            handleKeyExceptionMenu.Click += new EventHandler(OverrideUpstreamKey_Click);

                            overrideContextMenu.DropDownItems.Add(handleKeyExceptionMenu);
                        }
                    }

                    // The Override Key entry stays in the menu but is hidden when no upstream id
                    // qualified.
                    overrideContextMenu.Visible = overrideContextMenu.DropDownItems.Count > 0;
                }
            }

            // Find Usages
            if (RaltaRix.Automation.ConnectableHost.GetBaseInstance(this.ConnectableHost, null) != null || this.ConnectableHost.IsHostingService() || this.ConnectableHost.IsStaticMember)
            {
                if (menu.Items.Count > 0 && !(menu.Items[menu.Items.Count - 1] is GoToolStripSeparator))
                    menu.Add(new GoToolStripSeparator());

                ToolStripMenuItem itemMenu = new ToolStripMenuItem("&Find Usages", null, new EventHandler(this.FindUsages_Click));
                menu.Add(itemMenu);

                // Manage properties appears only in an editable designer, for property hosts with
                // more than one prototype.
                if (!IsDesignerReadOnly && this.ConnectableHost is ConnectableProperties)
                    if (this.ConnectableHost.MemberPrototypes.Length > 1)
                    {
                        menu.Add(new GoToolStripSeparator());
                        itemMenu = new ToolStripMenuItem("Manage properties", null, new EventHandler(this.ManageProperties_Click));
                        menu.Add(itemMenu);
                    }
            }

            // Open a Container Block
            if (RaltaRix.Automation.ConnectableHost.GetBaseInstance(this.ConnectableHost, null) != null)
            {
                IComponent parent = HierarchyHelper.GetParent(ConnectableHost);

                // Open is offered only when the instance belongs to a container other than the
                // design component shown here.
                if (parent != DesignComponent)
                {
                    menu.Add(new GoToolStripSeparator());

                    handleKeyExceptionMenu = new ToolStripMenuItem("&Open");
                    handleKeyExceptionMenu.Click += new EventHandler(OpenContainer_Click);
                    menu.Add(handleKeyExceptionMenu);
                }
            }

            // The disconnect commands
            if (!IsDesignerReadOnly && !view.IsDebuggerActive())
            {
                ToolStripMenuItem disconnectInputdatalinks = new GoToolStripMenuItem("Input Data Links", new EventHandler(OnDisconnect_InputDataLinks_Click));
                ToolStripMenuItem disconnectOutputdatalinks = new GoToolStripMenuItem("Output Data Links", new EventHandler(OnDisconnect_OutputDataLinks_Click));

                // Each disconnect entry is enabled only when the block has non-execution data
                // links on that side; the submenu is added only if one of them is enabled.
                disconnectInputdatalinks.Enabled = SourceLinks.OfType<AutomationLink>().Any(i => i.ExecutionLink == false);
                disconnectOutputdatalinks.Enabled = DestinationLinks.OfType<AutomationLink>().Any(i => i.ExecutionLink == false);

                if (disconnectInputdatalinks.Enabled || disconnectOutputdatalinks.Enabled)
                {
                    ToolStripDropDownMenu inputDropDown = disconnectInputdatalinks.DropDown as ToolStripDropDownMenu;
                    if (inputDropDown != null)
                        inputDropDown.ShowImageMargin = false;

                    handleKeyExceptionMenu = new ToolStripMenuItem("&Disconnect");
                    menu.AddSeparator();
                    menu.AddGroupItem(handleKeyExceptionMenu);
                    handleKeyExceptionMenu.DropDownItems.Add(disconnectInputdatalinks);
                    handleKeyExceptionMenu.DropDownItems.Add(disconnectOutputdatalinks);
                }

                ToolStripMenuItem replaceMenu = null;
                if (!this.ConnectableHost.IsPlaceholder)
                {
                    menu.AddSeparator();

                    handleKeyExceptionMenu = new ToolStripMenuItem("&Replace");
                    handleKeyExceptionMenu.Click += new EventHandler(Replace_Click);
                    menu.Add(handleKeyExceptionMenu);
                    replaceMenu = handleKeyExceptionMenu;

                    // Convert to placeholder is offered only for a set instance id whose parent is
                    // not this block's automator.
                    if (ComponentIdentity.IsNullOrEmpty(ConnectableHost.InstanceUniqueId) == false &&
                        ConnectableHost.InstanceUniqueId.ParentId != this.ConnectableHost.Automator?.UniqueId)
                    {
                        handleKeyExceptionMenu = new ToolStripMenuItem("Convert to placeholder");
                        handleKeyExceptionMenu.Click += ConvertToPlaceholder_Click;
                        menu.Add(handleKeyExceptionMenu);
                    }
                }

                IAutomationDesigner automationDesigner = this.ServiceProvider.GetService<RaltaRix.Automation.Design.Services.IAutomationDesigner>(true);
                bool replaceBlockResult;
                // When the designer reports that the block cannot be replaced, Replace stays in
                // the menu but is disabled.
                if (!automationDesigner.CanReplaceBlock(this, out replaceBlockResult) && replaceMenu != null)
                {
                    replaceMenu.Enabled = false;
                }
            }

            // Debug Editor
            if (view.IsDebuggerActive())
            {
                // Debug editors are offered only in live debugging, not while the debugger is in
                // playback mode.
                if (!this.mAutomationDebuggerInfoService.IsInPlaybackMode)
                {
                    Torrovio.RaltaRix.Design.IDebugEditorService service = this.ServiceProvider.GetService<Torrovio.RaltaRix.Design.IDebugEditorService>(true);
                    var editors = service?.GetEditors(ConnectableHost.InstanceType);
                    if (editors.Any())
                    {
                        if (menu.Items.Count > 0)
                            menu.Add(new GoToolStripSeparator());

                        foreach (var editor in editors)
                        {
                            if (!string.IsNullOrWhiteSpace(editor.Verb))
                            {
                                handleKeyExceptionMenu = new ToolStripMenuItem(editor.Verb) { Tag = editor };
                                // The handler reads the editor back from the item's Tag and edits
                                // the runtime instance, not the design-time one.
                                handleKeyExceptionMenu.Click += (sender, e) =>
                                {
                                    var editorMenu = (sender as ToolStripMenuItem).Tag as IDebugEditor;
                                    if (editorMenu == null)
                                        return;

                                    editorMenu.Edit(this.GetRuntimeInstance());
                                };
                                menu.Add(handleKeyExceptionMenu);
                            }
                        }
                    }
                }
            }

            return menu.Items.Count > 0 ? menu : null;
        }

        public void OnShow()
        {
        }

        private void ManageProperties_Click(object sender, EventArgs e)
        {
            ManageProperties();
        }

        /// <summary>
        /// When the host has no instance id but hosts a service or a static member, an id is built
        /// from its instance and display names, such as "Mail\Send", and the search is marked as a
        /// service search.
        /// </summary>
        private void FindUsages_Click(object sender, EventArgs e)
        {
            var id = ConnectableHost.InstanceUniqueId;
            bool hostService = false;
            if (ComponentIdentity.IsNullOrEmpty(id))
            {
                hostService = ConnectableHost.IsHostingService() || ConnectableHost.IsStaticMember;
                if (hostService)
                {
                    id = new ComponentIdentity(this.ConnectableHost.InstanceName + "\\" + this.ConnectableHost.DisplayName);
                }
            }

            // Delegate the actual work to AutomationService's 'FindUsages'
            mAutomationUiBridgeService?.FindUsages(id, hostService);
        }

        private void OverrideUpstreamKey_Click(object sender, EventArgs e)
        {
            if (mKeyFittingBlock == null)
                return;

            ToolStripMenuItem item = (ToolStripMenuItem)sender;

            mKeyFittingBlock.OverrideKey((ComponentIdentity)item.Tag);
        }

        /// <summary>
        /// Toggles KeyNotFoundException handling: the host flag and the exception fitting are
        /// changed together, then a relayout resizes the block.
        /// </summary>
        private void HandleKeyNotFound_Click(object sender, EventArgs e)
        {
            if (ConnectableHost.ExceptionsHandled)
            {
                ConnectableHost.ExceptionsHandled = false;
                RemoveExceptionFitting();
            }
            else
            {
                ConnectableHost.ExceptionsHandled = true;
                AddExceptionFiting();
            }

            // Sync up fitting views on the connected blocks
            Layout();
        }

        /// <summary>
        /// Entry point calls open the automation they point to; other blocks use their own instance
        /// id. The parent id opens its designer, and the instance is then selected in it.
        /// </summary>
        private void OpenContainer_Click(object sender, EventArgs e)
        {
            // If this is a service call, use that id
            ComponentIdentity uniqueId;
            EntryPointMethodInfo methodInfo = this.ConnectableHost?.MemberInfo as EntryPointMethodInfo;
            if (methodInfo != null)
            {
                uniqueId = methodInfo.EntryPointAutomationId;
            }
            else
            {
                uniqueId = this.InstanceUniqueId;
            }

            mAutomationUiBridgeService?.OpenDesignerFromActiveDesigner(uniqueId?.ParentId, true);

            //after the designer view is loaded and active, find the designer component of the current instance and set the focus to it.
            IComponent parentComponent = ComponentIndexService.GetInstance(uniqueId?.ParentId);
            if (parentComponent is RaltaRix.Design.IDesignComponent && parentComponent.Site != null)
            {
                System.ComponentModel.Design.ISelectionService selectionService = parentComponent.Site.GetService<System.ComponentModel.Design.ISelectionService>(true);
                IComponent parent = ComponentIndexService.GetInstance(uniqueId);

                if (parent != null && selectionService != null)
                    selectionService?.SetSelectedComponents(new object[] { parent });
            }

        }

        private void Replace_Click(object sender, EventArgs e)
        {
            IAutomationDesigner automationDesigner = this.ServiceProvider.GetService<RaltaRix.Automation.Design.Services.IAutomationDesigner>(true);
            automationDesigner.ReplaceBlock(this);
        }

        private void ConvertToPlaceholder_Click(object sender, EventArgs e)
        {
            IAutomationDesigner automationDesigner = this.ServiceProvider.GetService<RaltaRix.Automation.Design.Services.IAutomationDesigner>(true);
            automationDesigner.ConvertToPlaceholder(this);
        }

        private void OnDisconnect_InputDataLinks_Click(object sender, EventArgs e)
        {
            mAutomationDesigner.RemoveDataLinks(
                                SourceLinks.OfType<AutomationLink>(), "remove input data links");
        }

        private void OnDisconnect_OutputDataLinks_Click(object sender, EventArgs e)
        {
            mAutomationDesigner.RemoveDataLinks(
            DestinationLinks.OfType<AutomationLink>(), "remove output data links");
        }

        /// <summary>
        /// Does nothing when handling is already on, so the exception fitting is never added twice.
        /// </summary>
        public override void EnableKeyExceptionHandling()
        {
            if (ConnectableHost.ExceptionsHandled)
                return;

            ConnectableHost.ExceptionsHandled = true;
            AddExceptionFiting();

            // Sync up fitting views on the connected blocks
            Layout();
        }

        /// <summary>
        /// Builds the KeyNotFoundException fitting bound to the host type's ExceptionThrown event;
        /// GetPort returns this fitting's out port for that member name, so links made from it
        /// attach here.
        /// </summary>
        private void AddExceptionFiting()
        {
            EventInfo exceptionThrownEvent = this.ConnectableHost.GetType().GetEvent("ExceptionThrown");
            ExecutionFitting keyExceptionFitting =
               new ExecutionFitting("KeyNotFoundException", ComponentIdentity.Empty, null,
                   ExtendedProperty.GetUniqueId(this.ConnectableHost), exceptionThrownEvent, this.ConnectableHost.Site);


            mExceptionFittingBlock = new FittingBlock();

            mExceptionFittingBlock.Initialize(keyExceptionFitting, this.ConnectableHost, ServiceProvider);
            mExceptionFittingBlock.BackColor = ControlPaint.LightLight(Color.LightCoral);
            mExceptionFittingBlock.GradientColor = Color.White;
            mExceptionFittingBlock.BorderColor = this.mAutomationThemeService.GeneralBorderColor;
            mExceptionFittingBlock.ShowBorder = true;
            this.Add(mExceptionFittingBlock);
        }

        /// <summary>
        /// Removes the fitting from the block and drops the reference, so GetPort, layout and width
        /// no longer see it.
        /// </summary>
        private void RemoveExceptionFitting()
        {
            Remove(mExceptionFittingBlock);
            mExceptionFittingBlock = null;
        }

        /// <summary>
        /// Resolves the live instance through the runtime service bridge using the host's instance
        /// id; returns null when the bridge or the runtime component index is unavailable.
        /// </summary>
        private IComponent GetRuntimeInstance()
        {
            // for debugger, fetch the runtime instance
            var bridge = ServiceProvider.GetService<IRuntimeServiceBridge>(true);
            if (bridge == null)
                return null;

            var svc = bridge.GetRuntimeService<IComponentIndexService>();
            if (svc == null)
                return null;

            return svc.GetInstance(this.ConnectableHost.InstanceUniqueId);
        }
    }
}
