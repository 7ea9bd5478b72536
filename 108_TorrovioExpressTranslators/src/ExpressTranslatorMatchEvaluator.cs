/*
 * Scores how well a translator type fits a native type name and version, using the
 * NativeTypeAttribute entries on the translator. A direct name match gets the best per-attribute
 * version score plus a bonus of 100. Otherwise the container's ancestor names for the native type
 * are tried, and those score without the bonus, so any direct match outranks any inherited one.
 * Ancestor lists are cached in a dictionary shared by all callers of this singleton, guarded by a
 * reader-writer lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using RaltaRix.Adapters.ExpressTranslators;
using RaltaRix.ExpressTranslators;
using Torrovio.RaltaRix;

namespace Torrovio.ExpressTranslators
{
    [Service(typeof(IExpressTranslatorMatchEvaluator), ServiceType.Singleton, SupportedContainers.All)]
    public class ExpressTranslatorMatchEvaluator : IExpressTranslatorMatchEvaluator
    {
        /// <summary>
        /// Maps a type name to its ancestor name list as returned by the container.
        /// GetInheritanceTree fills it lazily and nothing here ever empties it.
        /// </summary>
        private readonly Dictionary<string, List<string>> mAncestorDictionary = new Dictionary<string, List<string>>();
        private readonly ReaderWriterLockSlim mAncestorLock = new ReaderWriterLockSlim();
        private const int SPECIFIC_TYPE_BONUS_SCORE = 100;

        public int GetTranslatorMatchScore(IExpressContainer container, string nativeTypeName, string nativeVersion, Type expressTranslatorType)
        {
            if (container is null)
                throw new ArgumentNullException(nameof(container));

            if (string.IsNullOrEmpty(nativeTypeName))
                throw new ArgumentNullException(nameof(nativeTypeName));

            if (expressTranslatorType is null)
                throw new ArgumentNullException(nameof(expressTranslatorType));

            IEnumerable<NativeTypeAttribute> nativeAttributes = expressTranslatorType.GetCustomAttributes<NativeTypeAttribute>();

            // A translator without NativeTypeAttribute scores 0, which the base service treats as
            // not a candidate.
            if (!nativeAttributes.Any())
                return 0;

            int bestMatchScore = 0;

            // First, check to see if type directly matches one of the attributes
            foreach (NativeTypeAttribute nta in nativeAttributes)
            {
                if (TypesMatch(nta, nativeTypeName))
                {
                    int matchScore = GetMatchScore(nta, nativeVersion);
                    if (matchScore > bestMatchScore)
                    {
                        bestMatchScore = matchScore;
                    }
                }
            }

            // If we found the direct match, add the BONUS_SCORE to that score
            if (bestMatchScore > 0)
            {
                // Example: with no version given, each matching attribute scores 99, so the result
                // is 199. A version inside a Min/Max range scores 100, giving 200.
                return bestMatchScore + SPECIFIC_TYPE_BONUS_SCORE;
            }
            else
            {
                // Otherwise, walk up inheritance tree to find an acceptable match in the attributes.
                List<string> inheritanceTree = GetInheritanceTree(container, nativeTypeName);

                // Each attribute is tested against the tree in list order and stops at its first
                // matching name, so only the earliest ancestor it matches counts for it. The score
                // depends on that attribute's version limits, not on how far up the tree the match
                // was.
                foreach (NativeTypeAttribute nta in nativeAttributes)
                {
                    foreach (string testTypeName in inheritanceTree)
                    {
                        if (TypesMatch(nta, testTypeName))
                        {
                            int matchScore = GetMatchScore(nta, nativeVersion);
                            if (matchScore > bestMatchScore)
                            {
                                bestMatchScore = matchScore;
                            }

                            break;
                        }
                    }
                }
            }

            return bestMatchScore;
        }

        private int GetMatchScore(NativeTypeAttribute nativeTypeAttribute, string nativeVersionString)
        {
            // Order matters here. An empty version returns before any parsing, but any non-empty
            // string is parsed before the limits are looked at, so an unparsable version throws
            // even for attributes with no limits.
            if (string.IsNullOrEmpty(nativeVersionString))
            {
                return 99; // No version to test against, but doesn't tell us anything about the match either.
            }

            if (!Version.TryParse(nativeVersionString, out Version nativeVersion))
            {
                throw new ApplicationException("Invalid version string '" + nativeVersionString + "'");
            }

            // Bounded limits rank highest: no limits score 1, only a minimum scores 2, only a
            // maximum scores 3, and both score 100. Bounds are inclusive. Example: version 2.5
            // against Min 2.0 and Max 3.0 scores 100, but against Min 3.0 alone it scores 0.
            if ((nativeTypeAttribute.MinVersion is null) && (nativeTypeAttribute.MaxVersion is null))
            {
                return 1; // No version limits assigned
            }

            if (nativeTypeAttribute.MaxVersion is null)
            {
                // No upper limit assigned.
                if (nativeTypeAttribute.MinVersion <= nativeVersion)
                {
                    return 2;
                }
                else
                {
                    return 0;
                }
            }

            if (nativeTypeAttribute.MinVersion is null)
            {
                // No lower limit assigned.
                if (nativeTypeAttribute.MaxVersion >= nativeVersion)
                {
                    return 3;
                }
                else
                {
                    return 0;
                }
            }

            if ((nativeVersion >= nativeTypeAttribute.MinVersion) && (nativeVersion <= nativeTypeAttribute.MaxVersion))
            {
                return SPECIFIC_TYPE_BONUS_SCORE;
            }

            return 0;
        }

        private bool TypesMatch(NativeTypeAttribute nativeAttribute, string typeName)
        {
            // A non-null answer from the attribute decides the match on its own; null means the
            // attribute defers to the name comparison.
            bool? typeMatch = nativeAttribute.TypesMatch(typeName);
            if (typeMatch.HasValue)
            {
                return typeMatch.Value;
            }
            return GetSimpleTypeName(nativeAttribute.TypeName) == GetSimpleTypeName(typeName);
        }

        private string GetSimpleTypeName(string fullTypeName)
        {
            // Keeps only the text before the first comma, so "Ns.Type, Assembly" and "Ns.Type"
            // compare equal.
            string[] nameParts = fullTypeName.Split(",".ToCharArray());
            return nameParts[0];
        }

        private List<string> GetInheritanceTree(IExpressContainer container, string nativeTypeName)
        {
            // Only one thread at a time can hold the upgradeable read lock, so two threads cannot
            // both miss the same name and both insert it.
            mAncestorLock.EnterUpgradeableReadLock();
            try
            {
                if (mAncestorDictionary.TryGetValue(nativeTypeName, out List<string> ancestorList))
                {
                    return ancestorList;
                }
                else
                {
                    mAncestorLock.EnterWriteLock();
                    try
                    {
                        ancestorList = new List<string>();
                        IEnumerable<string> ancestorTypeNames = container.GetAncestorTypeNames(nativeTypeName);
                        // When the container returns null, an empty list is returned but not
                        // cached, so the container is asked again on the next call.
                        if (ancestorTypeNames != null)
                        {
                            ancestorList.AddRange(ancestorTypeNames);

                            // Add cannot meet an existing key, because the miss was checked under
                            // the same upgradeable lock.
                            mAncestorDictionary.Add(nativeTypeName, ancestorList);

                            if (ancestorList.Count > 1)
                            {
                                // To aid future duplicate-finding efforts, also add all of the lists shorter than this to the dictionary
                                for (int i = 1; i < ancestorList.Count; i++)
                                {
                                    string baseTypeName = ancestorList[i];
                                    List<string> shorterList = new List<string>();
                                    for (int j = i; j < ancestorList.Count; j++)
                                    {
                                        shorterList.Add(ancestorList[j]);
                                    }
                                    mAncestorDictionary[baseTypeName] = shorterList; // clobbers current dictionary item
                                }
                            }
                        }
                    }
                    finally
                    {
                        mAncestorLock.ExitWriteLock();
                    }

                    return ancestorList;
                }
            }
            finally
            {
                mAncestorLock.ExitUpgradeableReadLock();
            }
        }
    }
}
