/*
 * Produces, checks and cleans component names, limited by MaxNameLength.
 */
using System;

namespace Torrovio.RaltaRix.Design;

public interface INamingRulesService
{
    void Initialize();
    void Reload();

    int MaxNameLength { get; }

    /// <summary>
    /// Builds a name from the type alone, with no suggested name.
    /// </summary>
    string GetValidName(Type type);

    string GetValidName(string name,
                        Type type);

    string GetValidName(string name);

    bool IsValidName(string name);
    string StripInvalidChars(string name);
}
