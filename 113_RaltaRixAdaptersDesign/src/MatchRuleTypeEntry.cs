/*
 * Describes one match rule type for the design-time rule lists: its display text, plus the target
 * types and options declared by its MatchRule attributes. All data is read by reflection once in
 * the constructor and then only read back, except OtherMatchRuleAllow, which also has a setter.
 * Equality and hashing use the rule Type alone, which lets collections of entries treat two
 * entries for the same type as duplicates.
 */
using System;
using System.Reflection;
using System.ComponentModel;

using RaltaRix.Adapters;
using RaltaRix.Adapters.MatchRules;

namespace RaltaRix.Adapters.Design
{
    public class MatchRuleTypeEntry : IMatchRuleTypeEntry
    {

        public MatchRuleAllow OtherMatchRuleAllow
        {
            get { return mOtherMatchRuleAllow; }
            set { mOtherMatchRuleAllow = value; }
        }   //OtherMatchRuleAllow{}


        public string Description
        {
            get { return mDesc; }
        }	//Description{}


        public Type[] SupportedTypes
        {
            get { return mSupportedTypes; }
        }	//SupportedTypes{}


        public Type Type
        {
            get { return mType; }
        }	//Type{}


        public bool XrayRequired { get { return mXrayRequired; } }

        public string AllowRuleKey { get { return mAllowRuleKey; } }

        public bool AppliesToToplevel { get { return mAppliesToToplevel; } }


        public MatchRuleTypeEntry(Type type)
        {
            mType = type;
            mDesc = GetDescription(type);
            mSupportedTypes = GetSupportedTypes(type, out mOtherMatchRuleAllow, out mAllowRuleKey, out mAppliesToToplevel,
                out mXrayRequired);
        }			//MatchRuleTypeEntry()


        /// <summary>
        /// Entries for the same rule Type are equal whatever their other values. Against any other
        /// kind of object, the inherited reference comparison applies.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is MatchRuleTypeEntry)
                return Type.Equals(((MatchRuleTypeEntry)obj).Type);
            else
                return base.Equals(obj);
        }	//Equals()


        /// <summary>
        /// Hashes the Type so that the hash agrees with Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return Type.GetHashCode();
        }	//GetHashCode()


        #region public static methods
        public static string GetDescription(Type type)
        {
            string returnValue;
            // Looks for a DescriptionAttribute, including inherited ones. Without one, a rule
            // class named SampleRule is described as "SampleRule".
            DescriptionAttribute attribute = Attribute.GetCustomAttribute(type, typeof(DescriptionAttribute), true) as DescriptionAttribute;
            if (attribute != null)
            {
                returnValue = attribute.Description;
            }
            else
            {
                returnValue = type.Name;
            }

            return returnValue;
        }   //GetDescription()


        public static string GetDescription(IMatchRule matchRule)
        {
            string returnValue;
            // A rule instance that implements IMatchRuleDescriptor supplies its own text;
            // otherwise the type-based description is used.
            RaltaRix.Adapters.MatchRules.IMatchRuleDescriptor descriptor = matchRule as RaltaRix.Adapters.MatchRules.IMatchRuleDescriptor;
            if (descriptor != null)
            {
                returnValue = descriptor.GetDescription();
            }
            else
            {
                returnValue = GetDescription(matchRule.GetType());
            }

            return returnValue;
        }   //GetDescription()


        public static Type[] GetSupportedTypes(Type type, out MatchRuleAllow otherMatchRuleAllow,
                out string allowRuleKey, out bool appliesToToplevel, out bool xrayRequired)
        {
            // These defaults are returned when the type carries no MatchRule attribute. The
            // returned array is then empty, so the entry matches no target type.
            otherMatchRuleAllow = MatchRuleAllow.Deny;
            allowRuleKey = null;
            appliesToToplevel = true;
            xrayRequired = false;
            MatchRuleAttribute[] attributes = (MatchRuleAttribute[])Attribute.GetCustomAttributes(
                type, typeof(MatchRuleAttribute), true);
            Type[] supportedTypes = new Type[attributes.Length];
            for (int i = 0; i < attributes.Length; i++)
            {
                supportedTypes[i] = attributes[i].TargetType;
                // Allow or Required from any attribute overrides the Deny default, and a later
                // non-Deny value replaces an earlier one, but Deny never resets it. Attributes
                // Required then Allow give Allow; Allow then Deny give Allow.
                if (attributes[i].OtherMatchRuleAllow == MatchRuleAllow.Allow)
                    otherMatchRuleAllow = MatchRuleAllow.Allow;
                else if (attributes[i].OtherMatchRuleAllow == MatchRuleAllow.Required)
                    otherMatchRuleAllow = MatchRuleAllow.Required;
                // These three options take the value of the last attribute in the array, because
                // each loop pass overwrites what earlier attributes set.
                allowRuleKey = attributes[i].AllowRuleKey;
                appliesToToplevel = attributes[i].AppliesToToplevel;
                xrayRequired = attributes[i].XrayRequired;
            }
            return supportedTypes;
        }   //GetSupportedTypes()
        #endregion public static methods

        string mDesc;
        Type mType;
        Type[] mSupportedTypes;
        MatchRuleAllow mOtherMatchRuleAllow;
        string mAllowRuleKey;
        bool mAppliesToToplevel;
        bool mXrayRequired;
    }			//MatchRuleTypeEntry{}
}			//namespace RaltaRix.Adapters.Design
