/*
 * Keeps a concurrent map from alternative ids to real ids. Register adds or overwrites an entry,
 * Unregister removes one, IsRegistered checks for an alternative id, and ResolveRealId turns an id
 * into its real id. Blank ids throw in every member except Unregister, which ignores them.
 */
using Torrovio.RaltaRix;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Torrovio.Design.Services
{
	/// <summary>
	/// Implementation of <see cref="IAlternativeAutomationRegistry"/>.
	/// </summary>
	/// <seealso cref="IAlternativeAutomationRegistry" />
	[Service(typeof(IAlternativeAutomationRegistry), ServiceType.Standard, SupportedContainers.Testing)]
	public class AlternativeAutomationRegistry : IAlternativeAutomationRegistry
	{
		/// <summary>
		/// Keyed by alternative id; ConcurrentDictionary allows concurrent reads and writes without
		/// external locking.
		/// </summary>
		private readonly ConcurrentDictionary<string, string> mAlternativeToRealId =
			new ConcurrentDictionary<string, string>();

		/// <inheritdoc cref="IAlternativeAutomationRegistry.Register" />
		public void Register(string alternativeId, string realId)
		{
			if (string.IsNullOrWhiteSpace(alternativeId))
			{
				// Whitespace-only strings throw ArgumentNullException too, not only null.
				throw new ArgumentNullException(nameof(alternativeId));
			}

			if (string.IsNullOrWhiteSpace(realId))
			{
				throw new ArgumentNullException(nameof(realId));
			}

			// Indexer assignment overwrites, so registering "alt1" twice keeps the last real id.
			mAlternativeToRealId[alternativeId] = realId;
		}

		/// <inheritdoc cref="IAlternativeAutomationRegistry.Unregister" />
		public void Unregister(string alternativeId)
		{
			if (string.IsNullOrWhiteSpace(alternativeId))
			{
				// A blank id is ignored quietly here, unlike the other members, which throw.
				return;
			}

			mAlternativeToRealId.TryRemove(alternativeId, out _);
		}

		/// <inheritdoc cref="IAlternativeAutomationRegistry.IsRegistered" />
		public bool IsRegistered(string id)
		{
			if (string.IsNullOrWhiteSpace(id))
			{
				throw new ArgumentNullException(nameof(id));
			}

			return mAlternativeToRealId.ContainsKey(id);
		}

		/// <inheritdoc cref="IAlternativeAutomationRegistry.ResolveRealId" />
		public string ResolveRealId(string id)
		{
			if (string.IsNullOrWhiteSpace(id))
			{
				throw new ArgumentNullException(nameof(id));
			}

			// Unmapped ids pass through, so ResolveRealId("x") returns "x"; IsRegistered checks
			// only alternative keys, so a real id gives false.
			return mAlternativeToRealId.TryGetValue(id, out var realId) ? realId : id;
		}
	}
}
