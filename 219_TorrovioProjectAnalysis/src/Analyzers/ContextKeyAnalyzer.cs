/*
 * Checks automation blocks that use clone context keys and reports at most one context-key
 * violation per block. Analyze narrows the blocks to linked property or method connectables that
 * sit in an automation or a reusable automation. It then resolves each block's live component and
 * clone context ids and compares those ids with the KeyInfos stored in the block's requested
 * property values. TryGetBlockProperties supplies the member prototypes and dynamic member names
 * that the per-key checks need. KeyInfos and dynamic members can arrive either as typed
 * collections or as XML text, and the private helpers read that text attribute by attribute.
 */
using Torrovio.Core.ComponentServices;
using Torrovio.Design;
using Torrovio.Design.Models;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.ProjectAnalysis.Models;
using Torrovio.ProjectAnalysis.Services;
using Torrovio.Shared;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using RaltaRix;
using RaltaRix.Automation;
using RaltaRix.Design;
using RaltaRix.DynamicMembers;
using Torrovio.Core.Extensions;
using RaltaRix.Reflection;

namespace Torrovio.ProjectAnalysis.Analyzers
{
    /// <summary>Analyzer that is used to find Automation children with context key related issues.
    /// e.g. when a user has a "Set Key" and it is either set to the "None" keyName or doesn't have a 
    /// linked DynamicMember that matches the KeyName set on the cloned child.</summary>
    [Service(typeof(IContextKeyAnalyzer), SupportedContainers = SupportedContainers.Shell)]
    [Violation("091", ViolationSeverity.Error, "Missing context key", "Automation block is missing context key(s).", "Context keys")]
    [Violation("092", ViolationSeverity.Error, "Invalid key: None", "Automation block has an invalid upstream key - KeyName: None.", "Context keys")]
    [Violation("093", ViolationSeverity.Error, "Invalid key: SmartKey", "Automation block has an invalid upstream key - Missing SmartKey.", "Context keys")]
    [Violation("094", ViolationSeverity.Error, "SmartKey missing input", "Automation block missing input for Key parameter.", "Context keys")]
    public class ContextKeyAnalyzer : BaseAutomationAnalyzer, IContextKeyAnalyzer
    {
        /// <summary>
        /// Name of the attribute on each KeyInfo child element that holds that field's value in the
        /// serialized XML read by TryGetChildValue.
        /// </summary>
        private const string VALUE_ATTRIB = "Value";
        /// <summary>
        /// Name of the attribute on each serialized DynamicPropertyInfo element that holds the
        /// member name read by GetDynamicMemberNames.
        /// </summary>
        private const string NAME_ATTRIB = "name";

        private readonly IComponentDictionaryService mComponentDictionaryService;
        private readonly IHierarchyHelperService mHierarchyHelperService;
        private readonly ILogger mLogger;
        private readonly IMemberService mMemberService;
        private readonly IViolationTypeLoaderService mViolationTypeLoaderService;
        private readonly IComponentInfoService mComponentInfoService;

        /// <summary>Initializes a new instance of the ContextKeyAnalyzer class</summary>
        public ContextKeyAnalyzer(IAnalyzerManager analyzerManager, IViolationFactory violationFactory, IAnalysisHelper analysisHelper,
            IComponentDictionaryService componentDictionaryService, IHierarchyHelperService hierarchyHelperService, ILogger logger,
            IMemberService memberService, IViolationTypeLoaderService violationTypeLoaderService, IComponentInfoService componentInfoService)
            : base(analyzerManager, violationFactory, analysisHelper)
        {
            mComponentDictionaryService = componentDictionaryService;
            mHierarchyHelperService = hierarchyHelperService;
            mLogger = logger;
            mMemberService = memberService;
            mViolationTypeLoaderService = violationTypeLoaderService;
            mComponentInfoService = componentInfoService;
        }

        /// <summary>Gets the requested properties in the form of a collection of RequestedProperty</summary>
        protected internal override IEnumerable<RequestedProperty> GetRequestedProperties()
        {
            // The property names requested here are the keys that GetKeyInfos and
            // GetDynamicMemberNames later look up in RequestedPropertyValues. Both owner types use
            // the same property names, so one lookup per property serves either kind of block.
            return new RequestedProperty[]
            {
                new RequestedProperty { OwnerFullTypeName = typeof(ConnectableProperties).FullName, PropertyName = nameof(ConnectableProperties.KeyInfos), PropertyType = typeof(KeyInfoCollection) },
                new RequestedProperty { OwnerFullTypeName = typeof(ConnectableMethod).FullName, PropertyName = nameof(ConnectableMethod.KeyInfos), PropertyType = typeof(KeyInfoCollection) },
                new RequestedProperty { OwnerFullTypeName = typeof(ConnectableProperties).FullName, PropertyName = nameof(ConnectableProperties.DynamicMembers), PropertyType = typeof(DynamicMemberCollection) },
                new RequestedProperty { OwnerFullTypeName = typeof(ConnectableMethod).FullName, PropertyName = nameof(ConnectableMethod.DynamicMembers), PropertyType = typeof(DynamicMemberCollection) }
            };
        }

        /// <summary>Analyzes the automation model, passed in, to find contextKey issues</summary>
        public override IEnumerable<Violation> Analyze(AutomationModel automationModel, IEnumerable<ComponentIdentity> externalComponentIds)
        {
            if (automationModel == null)
                throw new ArgumentNullException(nameof(automationModel));
            if (externalComponentIds == null)
                throw new ArgumentNullException(nameof(externalComponentIds));

            // Collects every violation across all blocks. A single block adds at most one entry,
            // because 091 is followed by continue and 092 to 094 break out of the key loop.
            var violations = new List<Violation>();

            foreach (var block in automationModel.Blocks)
            {
                // Without an instance id the block cannot be resolved to a component or to a
                // parent, so it is skipped.
                if (ComponentIdentity.IsNullOrEmpty(block.InstanceUniqueId))
                    continue;

                //When does the number of KeyInfos not equal the number of contextIds (numClones)? - The analyzer has been unable to diagnose this
                //We'll keep this in mind and fix it if it ever arises

                if (block.ConnectableType != typeof(ConnectableProperties) &&
                    block.ConnectableType != typeof(ConnectableMethod))
                {
                    //Not concerned, the block doesn't support context keys
                    continue;
                }

                if (block.InputLinks.Count == 0 && block.OutputLinks.Count == 0)
                {
                    //Not concerned, the block is not being used
                    continue;
                }

                // The parent id decides the context. Both the reusable automation and the reusable
                // automation definition kinds count as a reusable object.
                bool isAutomation = mComponentInfoService.IsDesignComponentKind(block.InstanceUniqueId.ParentId, DesignComponentKind.Automation);
                bool isReusableObject = mComponentInfoService.IsDesignComponentKind(block.InstanceUniqueId.ParentId, DesignComponentKind.ReusableAutomation) || mComponentInfoService.IsDesignComponentKind(block.InstanceUniqueId.ParentId, DesignComponentKind.ReusableAutomationDefinition);

                if (!isAutomation && !isReusableObject)
                {
                    //Not concerned, the block isn't in an automation or an enabled reusable automation module
                    continue;
                }

                // Inside a reusable object, only IKeyProvider instances are checked. Blocks placed
                // directly in an automation are checked whatever their instance type.
                if (isReusableObject && !typeof(IKeyProvider).IsAssignableFrom(block.InstanceType))
                {
                    //Not concerned, key providers are the only components in a reusable object that need context keys
                    continue;
                }

                // When the component cannot be found, the block is skipped silently and no
                // violation is recorded.
                if (!mComponentDictionaryService.TryGet(block.InstanceUniqueId, out IComponent instance))
                {
                    //Shouldn't happen since it is built in but just in case we couldn't get the instance
                    continue;
                }

                // The ids are enumerated here by Count and again inside the KeyInfo filter below,
                // once for each KeyInfo tested.
                IEnumerable<ComponentIdentity> keys = mHierarchyHelperService.GetCloneContextIds(instance);
                int numClones = keys.Count();

                //If there are no clone contexts or we can't get member prototypes there's nothing we can do.
                if (numClones == 0 || !TryGetBlockProperties(block, instance, out MemberPrototypeCollection memberPrototypes, out IEnumerable<string> dynamicMemberNames))
                    continue;
                //[Skip][Win: 5780] If all properties/methods on a block are contextless we can skip the context key analysis
                if (memberPrototypes.ToList().All(p => p.MatchingMember == null || p.MatchingMember.GetCustomAttributes<ContextlessAttribute>(true).Any(a => a is { Contextless: true })))
                    continue;

                // Keeps only the KeyInfos whose CloneContextId matches one of the instance's clone
                // contexts, so entries for other contexts are ignored. The filter is lazy and runs
                // again for Count and for the foreach.
                IEnumerable<KeyInfo> keyInfos = GetKeyInfos(block).Where(keyInfo => keys.Any(k => keyInfo.CloneContextId == k));

                // Example: with 3 clone contexts and only 2 matching KeyInfos, the block gets 091
                // and none of its keys are checked individually. Two KeyInfos that carry the same
                // matching id both count, so duplicates can satisfy this test.
                if (keyInfos.Count() < numClones)
                {
                    // [Win: 1827]
                    if (mViolationTypeLoaderService.GetSeverity("091") != ViolationSeverity.Ignore)
                    {
                        // 091 is attached to the block's connectable and part ids. It is not tied
                        // to any one clone context.
                        var violation = ViolationFactory.CreateViolation("091", block.ConnectableId, block.PartId);
                        violations.Add(violation);
                    }
                    continue;
                }

                foreach (KeyInfo keyInfo in keyInfos)
                {
                    // Stays null unless one of the checks below selects a violation for this key.
                    string violationId = null;

                    // KeyName None is only valid with 'Set Upstream' - [Win: 22524]
                    if (keyInfo.KeyType == CloneKeyType.Normal)
                    {
                        // A Normal key gets 092 only when all of these hold: it is not set
                        // upstream, 092 is not ignored, its name is exactly "None", and
                        // IsNoneKeyAllowed rejects the block.
                        if (!keyInfo.SetUpstream && mViolationTypeLoaderService.GetSeverity("092") != ViolationSeverity.Ignore &&
                            keyInfo.KeyName == "None" && !IsNoneKeyAllowed(block, memberPrototypes))
                        {
                            violationId = "092";
                        }
                    }
                    else if (keyInfo.KeyType == CloneKeyType.Smart)
                    {
                        // A Smart key gets 093 in any of three cases: it is set upstream, its name
                        // is blank, or no dynamic member name contains the key name as a
                        // substring. For example, KeyName "Id" is satisfied by a member named
                        // "OrderId".
                        if (mViolationTypeLoaderService.GetSeverity("093") != ViolationSeverity.Ignore &&
                            (keyInfo.SetUpstream || string.IsNullOrWhiteSpace(keyInfo.KeyName) || !dynamicMemberNames.Any(n => n.Contains(keyInfo.KeyName))))
                        {
                            violationId = "093";
                        }
                        else if (mViolationTypeLoaderService.GetSeverity("094") != ViolationSeverity.Ignore && !keyInfo.SetUpstream &&
                            !block.InputLinks.Any(l => !string.IsNullOrEmpty(l.ToMemberName) && l.ToMemberName.Contains(keyInfo.CloneContextId.ToString()))) // [Win: 21845]
                        {
                            // This is reached only when 093 did not apply. A non-upstream Smart
                            // key needs an input link whose ToMemberName contains the clone
                            // context id's string form, otherwise 094 is raised.
                            violationId = "094";
                        }
                    }

                    if (violationId != null)
                    {
                        var violation = ViolationFactory.CreateViolation(violationId, block.ConnectableId, block.PartId);
                        violations.Add(violation);
                        // The first failing key ends the loop, so the remaining keys of this block
                        // are not examined.
                        break;
                    }
                }
            }

            return violations;
        }

        /// <summary>
        /// Returns true only for IWaitControl blocks whose prototypes include either the IsCreated
        /// property or the WaitForCreate method. Every other block type rejects a "None" key.
        /// </summary>
        private bool IsNoneKeyAllowed(ConnectionBlockModel block, MemberPrototypeCollection memberPrototypes)
        {
            //The "None" keyName is only supported in certain scenarios, specifically the Wait For block.
            if (!typeof(IWaitControl).IsAssignableFrom(block.InstanceType))
                return false;

            // The match requires both the member kind and the name, so a method that happens to be
            // called IsCreated does not qualify.
            bool has_IsCreated = memberPrototypes.OfType<MemberPrototype>().Any(m => m.MemberType == MemberTypes.Property && m.MemberName == nameof(IWaitControl.IsCreated));
            if (has_IsCreated)
                return true;

            return memberPrototypes.OfType<MemberPrototype>().Any(m => m.MemberType == MemberTypes.Method && m.MemberName == nameof(IWaitControl.WaitForCreate));
        }

        /// <summary>
        /// Fills the member prototypes and dynamic member names for a block and returns false when
        /// the analysis cannot use them. Dynamic member names are assigned first, so they are set
        /// on every path. The type stored under ConnectableId decides where the prototypes come
        /// from. ComponentTypeInfo reads them from its extended metadata, ConnectableHost exposes
        /// them directly, and any other type logs a diagnostic and returns false with an empty
        /// collection.
        /// </summary>
        private bool TryGetBlockProperties(ConnectionBlockModel block, IComponent instance, out MemberPrototypeCollection memberPrototypes, out IEnumerable<string> dynamicMemberNames)
        {
            dynamicMemberNames = GetDynamicMemberNames(block);

            var type = mComponentDictionaryService.Get(block.ConnectableId);

            if (type is ComponentTypeInfo typeInfo)
            {
                memberPrototypes = typeInfo.GetExtendedMetaData("MemberPrototypes") as MemberPrototypeCollection;
                if (memberPrototypes == null)
                    return false;

                foreach (MemberPrototype memberPrototype in memberPrototypes)
                {
                    // Only prototypes whose MatchingMember is still null are looked up. Prototypes
                    // that are already resolved skip the member service call.
                    if (memberPrototype.MatchingMember == null)
                    {
                        try
                        {
                            var members = mMemberService.GetMember(memberPrototype.MemberName, memberPrototype.MemberType, instance);
                            // Keeps the first member returned for this name and kind that the
                            // prototype's Matches accepts. The second argument tells Matches
                            // whether the prototype is a method.
                            memberPrototype.MatchingMember = members.FirstOrDefault(m => memberPrototype.Matches(m, memberPrototype.MemberType == MemberTypes.Method));
                        }
                        catch (Exception ex)
                        {
                            mLogger.LogDiagnostics<ContextKeyAnalyzer>(StudioLoggerConsts.ANALYSIS, ex, $"Exception when retrieving member info for: {block.ConnectableId}"); 
                            // Any lookup failure abandons the whole block, so Analyze skips it
                            // without reporting a violation.
                            return false;
                        }
                    }
                }
            }
            else if (type is ConnectableHost host)
            {
                memberPrototypes = host.MemberPrototypes;
                if(memberPrototypes == null)
                    return false;
            }
            else
            {
                mLogger.LogDiagnostics<ContextKeyAnalyzer>(StudioLoggerConsts.ANALYSIS, $"Unexpected Connectable type for: {block.ConnectableId}");
                memberPrototypes = new MemberPrototypeCollection();
                return false;
            }

            return true;
        }

        /// <summary>Gets the dynamic member names, from the block, in the form of a collection of string</summary>
        private IEnumerable<string> GetDynamicMemberNames(ConnectionBlockModel block)
        {
            // This empty list is what every fallback path returns.
            var dynamicMemberNames = new List<string>();

            // When the requested value is absent, the result is no names. Analyze then raises 093
            // for any Smart key that has not already failed on being set upstream or on a blank
            // name.
            if(!block.RequestedPropertyValues.TryGetValue(nameof(ConnectableProperties.DynamicMembers), out object dynamicMemberValues))
                return dynamicMemberNames;

            //This should work but it is having issues with the RaltaRix classes when debugging
            if (dynamicMemberValues is DynamicMemberCollection typedDynamicMemberValues)
            {
                return typedDynamicMemberValues.OfType<DynamicPropertyInfo>().Select(d => d.Name);
            }

            // A value that is neither the typed collection nor non-blank text is treated as having
            // no dynamic members.
            if (!(dynamicMemberValues is string dynamicMembersText) || string.IsNullOrWhiteSpace(dynamicMembersText))
                return dynamicMemberNames;

            XElement root;
            try
            {
                root = XDocument.Parse(dynamicMembersText).Root;
            }
            catch (Exception ex)
            {
                // Malformed XML is logged and treated as having no names, rather than failing the
                // whole analysis.
                mLogger.LogDiagnostics<ContextKeyAnalyzer>(StudioLoggerConsts.ANALYSIS, ex, $"Failed to parse DynamicMemberCollection value for: {block.ConnectableId}");
                return dynamicMemberNames;
            }

            // Matches elements named with DynamicPropertyInfo's full type name at any depth under
            // the root. Each one adds its name attribute only when that attribute is present and
            // not blank.
            IEnumerable<XElement> elements = root.Descendants(typeof(DynamicPropertyInfo).FullName);
            if (!elements.Any())
                return dynamicMemberNames;

            foreach (XElement element in elements)
            {
                if (TryGetAttribute(element, NAME_ATTRIB, out XAttribute nameAttr) && !string.IsNullOrWhiteSpace(nameAttr.Value))
                    dynamicMemberNames.Add(nameAttr.Value);
            }

            return dynamicMemberNames;
        }

        /// <summary>Gets the key infos, from the block, in the form of a collection of KeyInfo</summary>
        private IEnumerable<KeyInfo> GetKeyInfos(ConnectionBlockModel block)
        {
            // A block with no KeyInfos value yields an empty sequence. When clone contexts exist
            // and the block's members are not all contextless, Analyze then reports 091.
            if (!block.RequestedPropertyValues.TryGetValue(nameof(ConnectableProperties.KeyInfos), out object keyInfoValues))
                return Array.Empty<KeyInfo>();

            //This should work but it is having issues with the RaltaRix classes when debugging.
            if (keyInfoValues is KeyInfoCollection typedKeyInfoValues)
            {
                return typedKeyInfoValues.OfType<KeyInfo>();
            }

            // Non-string or blank values are treated as having no keys.
            if (!(keyInfoValues is string keyInfoText) || string.IsNullOrWhiteSpace(keyInfoText))
                return Array.Empty<KeyInfo>();

            XElement root;
            try
            {
                root = XDocument.Parse(keyInfoText).Root;
            }
            catch (Exception ex)
            {
                // A parse failure is logged and treated as having no keys, which leads to the same
                // 091 outcome as a missing value.
                mLogger.LogDiagnostics<ContextKeyAnalyzer>(StudioLoggerConsts.ANALYSIS, ex, $"Failed to parse KeyInfos value for: {block.ConnectableId}");
                return Array.Empty<KeyInfo>();
            }

            // Each element whose name is KeyInfo's full type name becomes one KeyInfo, at any
            // depth under the root.
            IEnumerable<XElement> elements = root.Descendants(typeof(KeyInfo).FullName);
            if (!elements.Any())
                return Array.Empty<KeyInfo>();

            var keyInfos = new List<KeyInfo>();
            foreach (XElement element in elements)
            {
                // Any field that is missing or cannot be parsed keeps the value a new KeyInfo
                // starts with.
                KeyInfo keyInfo = new KeyInfo();

                // A blank CloneContextId text is not converted, so the identity keeps the default
                // the new KeyInfo starts with.
                if (TryGetChildValue(element, nameof(KeyInfo.CloneContextId), out XAttribute attribute) && !string.IsNullOrWhiteSpace(attribute.Value))
                    keyInfo.CloneContextId = new ComponentIdentity(attribute.Value);

                if (TryGetChildValue(element, nameof(KeyInfo.KeyName), out attribute))
                    keyInfo.KeyName = attribute.Value;

                // bool.TryParse ignores case, so both "True" and "false" are accepted. Any other
                // text leaves SetUpstream unchanged.
                if (TryGetChildValue(element, nameof(KeyInfo.SetUpstream), out attribute) && bool.TryParse(attribute.Value, out bool setUpstream))
                    keyInfo.SetUpstream = setUpstream;

                // Enum.TryParse without the ignore-case flag is case sensitive. It also accepts
                // numeric text such as "1".
                if (TryGetChildValue(element, nameof(KeyInfo.KeyType), out attribute) && Enum.TryParse(attribute.Value, out CloneKeyType keyType))
                    keyInfo.KeyType = keyType;

                keyInfos.Add(keyInfo);
            }
            return keyInfos;
        }

        /// <summary>Tries to get a child value from the element and outs the XAttribute</summary>
        private bool TryGetChildValue(XElement element, string childName, out XAttribute attribute)
        {
            attribute = null;

            // Searches all descendants, not only direct children, and takes the first element with
            // the requested name. For example, a child written as KeyName with a Value attribute
            // supplies the key name.
            XElement childElement = element.Descendants().FirstOrDefault(e => e.Name == childName);

            if (childElement == null)
                return false;

            // A child element that has no Value attribute counts as not found.
            return TryGetAttribute(childElement, VALUE_ATTRIB, out attribute);
        }

        /// <summary>Tries to get an Xattribute from the Xelement and outs the XAttribute</summary>
        private bool TryGetAttribute(XElement element, string attributeName, out XAttribute attribute)
        {
            // Returns null when the attribute is missing. The boolean result lets callers avoid
            // dereferencing that null.
            attribute = element.Attribute(attributeName);

            return attribute != null;
        }
    }
}
