/*
 * Contract for a control found by match rules: it holds MatchRules, a matching index, an expected
 * target type, key and Torrovio id settings, and Xray clone data. It can test a target or return
 * detailed match results.
 */
using RaltaRix.ComponentModel;
using RaltaRix.DynamicMembers;
using RaltaRix.Serialization;
using System;

namespace RaltaRix.Adapters
{
	public interface IMatchControl : IControl, IDynamicMemberProvider, IDynamicEventHandler, IDynamicMethodHandler, IDynamicPropertyHandler
	{
		MatchRuleList MatchRules { get; }
		int MatchingIndex { get; set; }
		System.Type TargetType { get; set; }
		string Key { get; set; }
		Torrovio.RaltaRix.UseKeysOrQuery UseKeysOrQuery { get; }
		bool UseKeys { get; set; }
		int TorrovioId { get; set; }
		int MatchedTorrovioId { get; }
		string XrayGuid { get; set; }
		bool IsXrayClone { get; set; }
		bool IsMatchedWithTorrovioID { get; set; }
		int NumberOfMatches { get; }
		/// <summary>
		/// Returns a bool and hands back an array of IMatchResult through the out parameter.
		/// </summary>
		bool GetMatchResults(ITarget target, out IMatchResult[] results);
		bool IsMatch(ITarget target);
		void ClearCloneComponentBluePrints();
		void ClearXrayInformation();
		Type GetExpectedTargetType();
	}
}
