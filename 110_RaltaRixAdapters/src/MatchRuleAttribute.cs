/*
 * Attribute placed on match rule classes to say which target type the rule applies to. It also
 * carries how the rule combines with other rules, an optional allow-rule key, whether it applies
 * at top level and whether an xray is required. One constructor takes a Type and the other takes a
 * type name that is resolved at construction. All options except TargetType can be changed after
 * construction.
 */
using System;

namespace RaltaRix.Adapters
{
    /// <summary>
    /// AllowMultiple lets one rule class declare several target types with one attribute each. With
    /// Inherited false, subclasses must declare their own.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = true)]
    public class MatchRuleAttribute : Attribute
    {
        private Type mTargetType;
        private MatchRuleAllow mOtherMatchRuleAllow;
        private string mAllowRuleKey;
        private bool mAppliesToToplevel;
        private bool mXrayRequired;

        public MatchRuleAttribute(Type targetType, MatchRuleAllow otherMatchRuleAllow = MatchRuleAllow.Default,
            string allowRuleKey = null, bool appliesToTopLevel = true, bool xrayRequired = false)
        {
            if (targetType == null) { throw new ArgumentNullException("targetType", "Target type cannot be null."); }
            mTargetType = targetType;
            mOtherMatchRuleAllow = otherMatchRuleAllow;
            mAllowRuleKey = allowRuleKey;
            mAppliesToToplevel = appliesToTopLevel;
            mXrayRequired = xrayRequired;
        }

        public MatchRuleAttribute(string targetTypeString, MatchRuleAllow otherMatchRuleAllow = MatchRuleAllow.Default,
            string allowRuleKey = null, bool appliesToTopLevel = true, bool xrayRequired = false)
        {
            if (targetTypeString == null)
            {
                throw new ArgumentNullException("targetTypeString", "Target type cannot be null.");
            }
            else
            {
                // Type.GetType returns null for a name it cannot resolve. A non-null string can
                // therefore still leave TargetType null, unlike the Type constructor, which
                // rejects null outright.
                mTargetType = Type.GetType(targetTypeString);
            }

            mOtherMatchRuleAllow = otherMatchRuleAllow;
            mAllowRuleKey = allowRuleKey;
            mAppliesToToplevel = appliesToTopLevel;
            mXrayRequired = xrayRequired;
        }

        public MatchRuleAllow OtherMatchRuleAllow
        {
            get { return mOtherMatchRuleAllow; }
            set { mOtherMatchRuleAllow = value; }
        }

        public Type TargetType
        {
            get { return mTargetType; }
        }

        public string AllowRuleKey
        {
            get { return mAllowRuleKey; }
            set { mAllowRuleKey = value; }
        }

        public bool AppliesToToplevel
        {
            get { return mAppliesToToplevel; }
            set { mAppliesToToplevel = value; }
        }

        public bool XrayRequired
        {
            get { return mXrayRequired; }
            set { mXrayRequired = value; }
        }
    }
}
