/*
 * Flags enum: None is zero and DotNet | Web combine to 3.
 */
using System;

namespace Torrovio.Applications.Metrics.Models
{
    [Flags]
    public enum TechType
    {
        None = 0,
        DotNet = 1,
        Web = 2
    }
}
