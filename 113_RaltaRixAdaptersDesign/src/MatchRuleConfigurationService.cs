/*
 * Keeps a registry of match rule types found by reflection and answers which of them apply to a
 * given target type. Assemblies are scanned lazily. The constructor scans the assemblies along the
 * ITarget type's own chain. Every GetSupportedMatchRules call first scans the assemblies of the
 * requested target type and its base types, so rules defined beside a new target kind show up the
 * first time that kind is queried. Each assembly is recorded and scanned at most once, entries can
 * also be added or removed one type at a time, and results are sorted by description without
 * regard to case.
 */
using System;
using System.Reflection;
using System.ComponentModel.Design;
using System.Collections;
using System.Collections.Generic;

using RaltaRix.Adapters;
using RaltaRix.Adapters.MatchRules;

namespace RaltaRix.Adapters.Design
{

    public class MatchRuleConfigurationService : IMatchRuleConfigurationService, IComparer<IMatchRuleTypeEntry>
    {

        public MatchRuleConfigurationService()
        {
            mMatchRuleTypeEntries = new List<IMatchRuleTypeEntry>();
            mMatchRuleAssemblies = new ArrayList();
            // The comparer takes the culture that is current when the service is constructed, and
            // Compare uses it to order entries by Description.
            mComparer = new CaseInsensitiveComparer();
            // Add all match rules from the assemblies of the ITarget type hierarchy.
            AddMatchRulesFromType(typeof(ITarget));
        }			//MatchRuleConfigurationService()


        protected void AddMatchRulesFromType(Type type)
        {
            // Recursion walks up BaseType only while the type is still assignable to ITarget and
            // stops at null. A target class derived from another target class therefore gets the
            // assemblies of both classes scanned.
            if (typeof(ITarget).IsAssignableFrom(type))
            {
                AddMatchRulesFromAssembly(type.Assembly);
                if (type.BaseType != null) AddMatchRulesFromType(type.BaseType);
            }
        }   //AddMatchRulesFromType()


        protected void AddMatchRulesFromAssembly(Assembly assembly)
        {
            lock (mMatchRuleAssemblies.SyncRoot)
            {
                // A second call for an assembly that is already recorded adds nothing, so repeated
                // queries for the same target type cost only this check.
                if (!mMatchRuleAssemblies.Contains(assembly))
                {
                    foreach (Type type in assembly.GetTypes())
                    {
                        // Abstract types are skipped, so only concrete rule types get entries.
                        if (typeof(IMatchRule).IsAssignableFrom(type) && !type.IsAbstract)
                            AddTypeEntry(type);
                    }
                    // The assembly is recorded only after all of its rule types have been added.
                    mMatchRuleAssemblies.Add(assembly);
                }
            }
        }   //AddMatchRulesFromAssembly()


        public void RemoveTypeEntry(Type type)
        {
            int index = -1;

            lock (((ICollection)mMatchRuleTypeEntries).SyncRoot)
            {
                for (int i = 0; i < mMatchRuleTypeEntries.Count; i++)
                {
                    if (mMatchRuleTypeEntries[i].Type == type)
                    {
                        index = i;
                        break;
                    }
                }

                // Only the first entry whose Type matches is removed, and an unknown type leaves
                // the list unchanged.
                if (index > -1)
                    this.mMatchRuleTypeEntries.RemoveAt(index);
            }
        }   //RemoveTypeEntry()


        public void AddTypeEntry(Type type)
        {
            lock (((ICollection)mMatchRuleTypeEntries).SyncRoot)
            {
                MatchRuleTypeEntry entry = new MatchRuleTypeEntry(type);
                // Contains relies on MatchRuleTypeEntry.Equals, which compares only Type, so
                // adding the same type twice keeps a single entry.
                if (!mMatchRuleTypeEntries.Contains(entry))
                    mMatchRuleTypeEntries.Add(entry);
            }
        }   //AddTypeEntry()


        public IMatchRuleTypeEntry[] GetSupportedMatchRules(ITarget target)
        {
            System.Type type = target.GetType();
            return GetSupportedMatchRules(type);
        }   //GetSupportedMatchRules()


        public IMatchRuleTypeEntry[] GetSupportedMatchRules(Type targetType)
        {
            List<IMatchRuleTypeEntry> entries = new List<IMatchRuleTypeEntry>();
            // AddMatchRulesFromAssembly takes this same lock again on the same thread, which works
            // because Monitor locks are re-entrant.
            lock (mMatchRuleAssemblies.SyncRoot)
            {
                // Have to make sure all MRT assemblies are loaded before we return them.
                AddMatchRulesFromType(targetType);

                foreach (IMatchRuleTypeEntry entry in mMatchRuleTypeEntries)
                {
                    foreach (Type type in entry.SupportedTypes)
                    {
                        // An entry qualifies when any of its supported types is the target type
                        // itself or a base type or interface of it. For example, a rule declared
                        // for a base target class matches a derived target type. The break keeps
                        // an entry from being added once per matching type, and an entry with no
                        // supported types never qualifies.
                        if (type.IsAssignableFrom(targetType))
                        {
                            entries.Add(entry);
                            break;
                        }
                    }
                }
            }
            entries.Sort(this);
            return entries.ToArray();
        }			//GetSupportedMatchRules()


        public int Compare(IMatchRuleTypeEntry x, IMatchRuleTypeEntry y)
        {
            return mComparer.Compare(x.Description, y.Description);
        }

        private List<IMatchRuleTypeEntry> mMatchRuleTypeEntries;
        private ArrayList mMatchRuleAssemblies;
        private CaseInsensitiveComparer mComparer;
    }			//MatchRuleConfigurationService{}
}			//RaltaRix.Adapters.Design{}
