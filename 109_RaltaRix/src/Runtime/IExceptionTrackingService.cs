/*
 * Single method that accepts an exception to report.
 */
using System;
using VeracodeAttributes;

namespace RaltaRix.Runtime
{
    public interface IExceptionTrackingService
    {
        void ReportException(Exception ex);
    }
}
