// Stands in for VeracodeAttributes.dll: attributes that record, on the code itself, what a static-analysis
// scan flagged and how it was dealt with. They carry text only; nothing reads them at run time.
using System;

namespace VeracodeAttributes
{
    /// <summary>Marks a member added after a scan: when, in which version, why, and by whom.</summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = false)]
    public sealed class VcAddedAttribute : Attribute
    {
        public VcAddedAttribute() { }

        public VcAddedAttribute(string comment)
        {
            Comment = comment;
        }

        public VcAddedAttribute(string date, string version, string comment, string team)
        {
            Date = date;
            Version = version;
            Comment = comment;
            Team = team;
        }

        public VcAddedAttribute(string comment, string version, string release, string description, string team)
        {
            Comment = comment;
            Version = version;
            Release = release;
            Description = description;
            Team = team;
        }

        public string Date { get; set; }
        public string Version { get; set; }
        public string Release { get; set; }
        public string Comment { get; set; }
        public string Description { get; set; }
        public string Team { get; set; }
    }

    /// <summary>Records the severity a scan gave a finding and the reviewer's comment on it.</summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = false)]
    public sealed class TorrovioVeracodeAttribute : Attribute
    {
        public const string TORROVIO_VC_LEVEL_OK_HIGH = "OK_HIGH";
        public const string TORROVIO_VC_LEVEL_RISKFALSE_MED = "RISKFALSE_MED";
        public const string TORROVIO_VC_LEVEL_CATEGORY_MISSING = "CATEGORY_MISSING";

        public string Severity { get; set; }
        public string Comment { get; set; }
    }
}
