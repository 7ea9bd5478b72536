using System;

namespace RaltaRix.Adapters.Design {
  /// <summary>
  /// Represents entry into a supported matc rule repository.
  /// </summary>
  public interface IMatchRuleTypeEntry {
    /// <summary>
    /// Gets the description.
    /// </summary>
    /// <value>The description.</value>
    string Description { get; }

    /// <summary>
    /// Gets the supported types.
    /// </summary>
    /// <value>The supported types.</value>
    Type[] SupportedTypes { get; }

    /// <summary>
    /// Gets the type.
    /// </summary>
    /// <value>The type.</value>
    Type Type { get; }

    /// <summary>
    /// Gets the other match rule allow.
    /// </summary>
    /// <value>The other match rule allow.</value>
    MatchRuleAllow OtherMatchRuleAllow { get; }

    /// <summary>
    /// Consumers holding this interface can only read these values, because none of the members has
    /// a setter.
    /// </summary>
    bool AppliesToToplevel { get; }
    bool XrayRequired { get; }
    string AllowRuleKey { get; }
  }
}
