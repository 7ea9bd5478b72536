/*
 * Status of a legacy test update; Description attributes give display text for two of the states.
 */
using System.ComponentModel;

namespace Torrovio.Automation.Design.Models
{
    public enum LegacyTestUpdateStatus
    {
        None = 0,
        [Description("In progress")]
        InProgress = 1,
        Updated = 2,
        [Description("Failed to update")]
        Failed = 3
    }
}
