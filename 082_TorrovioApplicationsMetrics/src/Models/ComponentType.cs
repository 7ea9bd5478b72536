/*
 * Flags enum, so Adapter | Control combines to 3.
 */
using System;


namespace Torrovio.Applications.Metrics.Models
{
    [Flags]
    public enum ComponentType
    {
        Adapter = 1,
        Control = 2
    }
}
