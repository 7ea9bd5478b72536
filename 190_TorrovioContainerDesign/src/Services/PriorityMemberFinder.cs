/*
 * Picks which members of a control to use, in priority order, from a loaded recorder
 * configuration. Initialize builds a lookup from "type full name, assembly name" keys to ordered
 * member lists, and it must run before any query. Each query matches those entries against the
 * control type's public methods and properties through reflection, and caches the result per type.
 * It then filters them into method, property-set or property-get uses. The order of the
 * configuration list is kept, so FirstOrDefault gives the highest-priority member. Per-instance
 * conditions are checked against property values, which are cached per component.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using RaltaRix;
using RaltaRix.Design;
using Torrovio.Core.ComponentServices;
using Torrovio.Design;
using Torrovio.RaltaRix;
using Torrovio.Recording.Shared.Models;
using Torrovio.Shared;

namespace Torrovio.Container.Design.Services
{
    [Service(typeof(IPriorityMemberFinder))]
    public class PriorityMemberFinder : IPriorityMemberFinder, IStartupInitialization
    {
        /// <summary>
        /// Pairs a reflected member with the configuration entry that selected it, so its condition
        /// and display name stay reachable.
        /// </summary>
        protected internal class MemberModelData
        {
            public MemberInfo MemberInfo { get; set; }
            public MemberModel ModelData { get; set; }
        }

        /// <summary>
        /// Bit flags for how a member may be used; a property can carry both PropSet and PropGet.
        /// </summary>
        [Flags]
        private enum MemberInclude { None = 0, Method = 1, PropSet = 2, PropGet = 4 }

        private readonly IDIProvider mDIProvider;
        private readonly IConfigurationService mConfigurationService;
        private readonly ILogger mLogger;
        private readonly IHierarchyHelperService mHierarchyHelperService;
        private bool mInitialized;
        private RecordersControlConfig mRecordersControlConfig;
        /// <summary>
        /// Keyed by configured FullName; empty until Initialize fills it, so lookups made earlier
        /// find no members.
        /// </summary>
        private Dictionary<string, List<MemberModel>> mTypeNameToMemberModelDictionary = new Dictionary<string, List<MemberModel>>();
        /// <summary>
        /// Per-type cache of matched members, built once on first query from the configuration
        /// loaded at that moment.
        /// </summary>
        private readonly Dictionary<Type, List<MemberModelData>> mTypeToActionAndSetValueMemberInfo = new Dictionary<Type, List<MemberModelData>>();
        /// <summary>
        /// Caches, per component instance and condition, the string value read for that condition;
        /// the first value read is reused on later calls.
        /// </summary>
        private readonly Dictionary<IComponent, Dictionary<ConditionModel, string>> mComponentToConditionValueDictionary = new Dictionary<IComponent, Dictionary<ConditionModel, string>>();

        public PriorityMemberFinder(
            IDIProvider diProvider,
            IConfigurationService configurationService,
            ILogger logger,
            IHierarchyHelperService hierarchyHelperService)
        {
            mDIProvider = diProvider;
            mConfigurationService = configurationService;
            mLogger = logger;
            mHierarchyHelperService = hierarchyHelperService;
        }

        /// <summary>
        /// Runs only once. ToDictionary and the later Add both throw if a control or manual step
        /// repeats a FullName already present.
        /// </summary>
        public void Initialize()
        {
            if (mInitialized)
            {
                return;
            }

            mRecordersControlConfig = GetModel();
            mTypeNameToMemberModelDictionary = mRecordersControlConfig.Controls.ToDictionary(x => x.FullName, x => x.Members);

            foreach (ManualStepModel x in mRecordersControlConfig.ManualSteps)
            {
                mTypeNameToMemberModelDictionary.Add(x.FullName, x.Members);
            }

            mInitialized = true;
        }

        /// <summary>
        /// Both flags are true, so the first configured member that passes its condition is
        /// returned, whether it is a method or a property.
        /// </summary>
        public MemberData GetActionPriorityMember(IComponent control)
        {
            if (control == null)
            {
                throw new ArgumentNullException(nameof(control));
            }
            return GetAllPriorityMembers(control, true, true).FirstOrDefault();
        }

        /// <summary>
        /// Only methods taking exactly one parameter of requiredDataType (or marked
        /// AllowRecordingMethod) qualify, along with properties with a public setter of exactly
        /// that type.
        /// </summary>
        public MemberData GetSetValuePriorityMember(IComponent control, Type requiredDataType)
        {
            if (control == null)
            {
                throw new ArgumentNullException(nameof(control));
            }
            if (requiredDataType == null)
            {
                throw new ArgumentNullException(nameof(requiredDataType));
            }
            return GetAllPriorityMembers(control, false, false, requiredDataType).FirstOrDefault();
        }

        /// <summary>
        /// With no required type, methods never qualify. The result is therefore the first
        /// configured property with a public getter or setter, or null.
        /// </summary>
        public MemberInfo GetValuePriorityMember(IComponent control)
        {
            if (control == null)
            {
                throw new ArgumentNullException(nameof(control));
            }
            return GetAllPriorityMembers(control, false, true)?.FirstOrDefault()?.MemberInfo;
        }

        public IReadOnlyCollection<MemberData> GetMemberDataByPriority(IComponent control)
        {
            if (control == null)
            {
                throw new ArgumentNullException(nameof(control));
            }
            return GetAllPriorityMembers(control, true, true);
        }

        public IReadOnlyCollection<MemberData> GetMemberDataByPriority(Type controlType)
        {
            if (controlType == null)
            {
                throw new ArgumentNullException(nameof(controlType));
            }
            return GetAllPriorityMembers(controlType, true, true);
        }

        /// <summary>
        /// Reads the configuration set by Initialize, so it must not be called before that.
        /// </summary>
        public IReadOnlyCollection<ManualStepModel> GetManualStepMemberData()
        {
            return mRecordersControlConfig.ManualSteps;
        }

        /// <summary>
        /// A failed load is logged and replaced by a new default configuration, so Initialize still
        /// completes.
        /// </summary>
        private RecordersControlConfig GetModel()
        {
            if (!mConfigurationService.Load(out RecordersControlConfig recordersControlConfig))
            {
                recordersControlConfig = new RecordersControlConfig();
                mLogger.LogError<PriorityMemberFinder>(StudioLoggerConsts.RECORDING, "Failed to load Recorders control configuration settings.");
            }
            return recordersControlConfig;
        }

        /// <summary>
        /// Builds the lookup key format, e.g. a type Foo.Bar in assembly Baz gives "Foo.Bar, Baz".
        /// </summary>
        private string QualifiedTypeName(Type type)
        {
            return type.FullName + ", " + type.Assembly.GetName().Name;
        }

        /// <summary>
        /// Uses the control's runtime type and drops members whose condition does not hold for this
        /// instance. Display names come from the hierarchy helper. A property allowed both uses
        /// yields a PropertySet entry before its PropertyGet entry.
        /// </summary>
        private List<MemberData> GetAllPriorityMembers(IComponent control, bool includeAllMethods,
            bool includeAllProperties, Type requiredDataType = null)
        {
            var controlType = control.GetType();
            var memberData = new List<MemberData>();
            foreach (MemberModelData member in UpdateTypeToActionAndSetValueMemberInfo(controlType))
            {
                MemberInclude include = GetMemberInclude(member, includeAllMethods, includeAllProperties, requiredDataType);
                string displayName = mHierarchyHelperService.GetMemberDisplayName(member.MemberInfo);
                if (include != MemberInclude.None && control != null
                    && ConditionEvaluator(control, controlType, member.ModelData.Condition))
                {
                    // Equality works here because a method only ever gets the Method flag, never a
                    // property flag.
                    if (include == MemberInclude.Method)
                    {
                        memberData.Add(new MemberData(member.MemberInfo, MemberUsage.Method, displayName));
                    }
                    if ((include & MemberInclude.PropSet) != 0)
                    {
                        memberData.Add(new MemberData(member.MemberInfo, MemberUsage.PropertySet, displayName));
                    }
                    if ((include & MemberInclude.PropGet) != 0)
                    {
                        memberData.Add(new MemberData(member.MemberInfo, MemberUsage.PropertyGet, displayName));
                    }
                }
            }
            return new List<MemberData>(memberData);
        }

        /// <summary>
        /// Type-only variant with no instance, so conditions are not evaluated. A condition's
        /// DisplayName, when set, replaces the member's own display name.
        /// </summary>
        private List<MemberData> GetAllPriorityMembers(Type controlType, bool includeAllMethods,
            bool includeAllProperties, Type requiredDataType = null)
        {
            var memberData = new List<MemberData>();
            foreach (MemberModelData member in UpdateTypeToActionAndSetValueMemberInfo(controlType))
            {
                MemberInclude include = GetMemberInclude(member, includeAllMethods, includeAllProperties, requiredDataType);
                string displayName = member.ModelData.Condition != null && !string.IsNullOrWhiteSpace(member.ModelData.Condition.DisplayName)
                    ? member.ModelData.Condition.DisplayName
                    : mHierarchyHelperService.GetMemberDisplayName(member.MemberInfo);
                if (include != MemberInclude.None)
                {
                    if (include == MemberInclude.Method)
                    {
                        memberData.Add(new MemberData(member.MemberInfo, MemberUsage.Method, displayName));
                    }
                    if ((include & MemberInclude.PropSet) != 0)
                    {
                        memberData.Add(new MemberData(member.MemberInfo, MemberUsage.PropertySet, displayName));
                    }
                    if ((include & MemberInclude.PropGet) != 0)
                    {
                        memberData.Add(new MemberData(member.MemberInfo, MemberUsage.PropertyGet, displayName));
                    }
                }
            }
            return new List<MemberData>(memberData);
        }

        /// <summary>
        /// The configured Member string must equal the reflection ToString text, e.g. "Void
        /// Click()" for a method or "System.String Text" for a property. Only public members are
        /// searched, and only the first matching overload is used. The lock guards the cache, so
        /// concurrent first queries build a type's list once.
        /// </summary>
        private List<MemberModelData> UpdateTypeToActionAndSetValueMemberInfo(Type controlType)
        {
            List<MemberModelData> memberModelDataList;
            lock (mTypeToActionAndSetValueMemberInfo)
            {
                if (!mTypeToActionAndSetValueMemberInfo.TryGetValue(controlType, out memberModelDataList))
                {
                    memberModelDataList = new List<MemberModelData>();
                    MethodInfo[] methods = controlType.GetMethods();
                    PropertyInfo[] properties = controlType.GetProperties();

                    foreach (MemberModel model in GetMemberModelForAncestorType(controlType))
                    {
                        MethodInfo method = methods.FirstOrDefault(m => m.ToString() == model.Member);
                        if (method != null)
                        {
                            memberModelDataList.Add(new MemberModelData { MemberInfo = method, ModelData = model });
                        }

                        PropertyInfo property = properties.FirstOrDefault(p => p.ToString() == model.Member);
                        if (property != null)
                        {
                            memberModelDataList.Add(new MemberModelData { MemberInfo = property, ModelData = model });
                        }
                    }
                    mTypeToActionAndSetValueMemberInfo.Add(controlType, memberModelDataList);
                }
            }

            return memberModelDataList;
        }

        /// <summary>
        /// A method counts when all methods are requested or it matches the required type. A
        /// property gets PropSet when it matches the required type. Only when no type is required
        /// and all properties are requested does it get PropSet for a public setter and PropGet for
        /// a public getter.
        /// </summary>
        private MemberInclude GetMemberInclude(MemberModelData member, bool includeAllMethods, bool includeAllProperties, Type requiredDataType)
        {
            var isMethodInfo = member.MemberInfo is MethodInfo;
            var isPropertyInfo = member.MemberInfo is PropertyInfo;
            MemberInclude memberInclude = MemberInclude.None;

            if (isMethodInfo)
            {
                if (includeAllMethods || MemberMatchesRequiredType(member, requiredDataType))
                {
                    memberInclude |= MemberInclude.Method;
                }
            }

            if (isPropertyInfo && MemberMatchesRequiredType(member, requiredDataType))
            {
                memberInclude |= MemberInclude.PropSet;
            }

            if (isPropertyInfo && includeAllProperties && requiredDataType == null)
            {
                var propertyInfo = member.MemberInfo as PropertyInfo;

                if (propertyInfo.GetSetMethod() != null)
                {
                    memberInclude |= MemberInclude.PropSet;
                }

                if (propertyInfo.GetGetMethod() != null)
                {
                    memberInclude |= MemberInclude.PropGet;
                }
            }

            return memberInclude;
        }

        /// <summary>
        /// Type checks use exact equality, so a parameter of a base or interface type does not
        /// match a derived requiredDataType.
        /// </summary>
        private bool MemberMatchesRequiredType(MemberModelData member, Type requiredDataType)
        {
            if (requiredDataType == null)
            {
                return false;
            }

            if (member.MemberInfo is MethodInfo methodInfo)
            {
                ParameterInfo[] paramInfos = methodInfo.GetParameters();
                if (paramInfos != null && paramInfos.Length == 1 && paramInfos[0].ParameterType == requiredDataType)
                {
                    return true;
                }

                // The attribute makes a method match any non-null required type, whatever its
                // parameters.
                foreach (CustomAttributeData attr in member.MemberInfo.CustomAttributes)
                {
                    if (attr.AttributeType == typeof(AllowRecordingMethodAttribute))
                    {
                        return true;
                    }
                }
            }
            else if (member.MemberInfo is PropertyInfo propertyInfo)
            {
                if (propertyInfo.GetSetMethod() != null && propertyInfo.PropertyType == requiredDataType)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A member without a condition always passes. Otherwise the named public property is read
        /// from the control, converted with ToString, and compared with condition.Value as an
        /// exact, case-sensitive string. For example, a bool property read as "True" does not equal
        /// a configured "true".
        /// </summary>
        private bool ConditionEvaluator(IComponent control, Type type, ConditionModel condition)
        {
            if (condition == null)
            {
                return true;
            }

            var found = false;
            string value = null;
            if (mComponentToConditionValueDictionary.TryGetValue(control, out Dictionary<ConditionModel, string> innerDictionary)
                && innerDictionary?.TryGetValue(condition, out value) == true)
            {
                found = true;
            }

            if (!found)
            {
                IPriorityMemberFinderHelper priorityMemberFinderHelper = mDIProvider.TryGetInstance<IPriorityMemberFinderHelper>();
                // Without the helper, or when it rejects the control, the condition counts as met
                // and nothing is cached.
                if (priorityMemberFinderHelper == null || !priorityMemberFinderHelper.IsValidControl(control))
                {
                    return true;
                }
                // A missing property or a null value gives null, which matches only a null
                // condition.Value.
                value = type.GetProperty(condition.Property)?.GetValue(control, null)?.ToString();
                if (innerDictionary == null)
                {
                    innerDictionary = new Dictionary<ConditionModel, string>();
                }
                innerDictionary.Add(condition, value);
                mComponentToConditionValueDictionary[control] = innerDictionary;
            }
            return value == condition.Value;
        }

        /// <summary>
        /// Walks from the type toward object and returns the list of the most derived configured
        /// type. For example, a MyButton derived from Button, with no entry of its own, uses
        /// Button's list; lists are never merged.
        /// </summary>
        private IEnumerable<MemberModel> GetMemberModelForAncestorType(Type targetType)
        {
            Type type = targetType;
            do
            {
                if (mTypeNameToMemberModelDictionary.TryGetValue(QualifiedTypeName(type), out List<MemberModel> memberModels))
                {
                    return memberModels;
                }
                type = type.BaseType;
            } while (type != null);

            return Enumerable.Empty<MemberModel>();
        }
    }
}
