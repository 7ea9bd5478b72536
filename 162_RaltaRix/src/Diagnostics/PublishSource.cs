/*
 * Tells log output raised as ordinary trace messages apart from output raised for an exception.
 */
using System;
using System.Diagnostics;
using VeracodeAttributes;

namespace RaltaRix.Diagnostics
{
    [TorrovioVeracode(Severity = TorrovioVeracodeAttribute.TORROVIO_VC_LEVEL_RISKFALSE_MED, Comment = "logging is internal.")]
    internal enum PublishSource
    {
        Trace,
        Exception
    }
}
