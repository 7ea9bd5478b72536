/*
 * Holds two public string constants; because they are const, callers compile the values in.
 */
using System;

namespace Torrovio.Design.Services
{
    public static class MatchingStatusServiceData
    {
        public const String MATCH_PROPERTY = "_Match_";
        public const String UNMATCH_PROPERTY = "_UnMatch_";
    }
}
