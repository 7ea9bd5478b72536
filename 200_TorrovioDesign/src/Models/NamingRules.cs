/*
 * Naming configuration read from NamingRules.json: a maximum name length plus two string maps,
 * both of which start empty rather than null.
 */
using System.Collections.Generic;
using Torrovio.Shared;

namespace Torrovio.Design.Models
{
    [Configuration("NamingRules.json", ConfigurationLocation.Custom)]
    public class NamingRules
    {
        public int MaxNameLength { get; set; }

        public Dictionary<string, string> ReplaceStringFromInvalidString { get; set; } = new();

        public Dictionary<string, string> PrefixFromTypeName { get; set; } = new();
    }
}
