/*
 * Supplies a window designer that reports MSFlexGridControl as its control type and logs a trace
 * line on each request.
 */
using System;
using RaltaRix.Adapters.Windows.Design;
using RaltaRix.Diagnostics;

namespace RaltaRix.Adapters.MSFlexGrid.Design;

public class MSFlexGridDesigner : WindowDesigner
{
    #region Public Methods

    /// <summary>
    /// Each call writes the trace message first, then returns the same type.
    /// </summary>
    public override Type GetControlType()
    {
        Diagnostic.TraceInfo($"-- Flex grid designer: returning type {nameof(Controls.MSFlexGridControl)}");
        return typeof(Controls.MSFlexGridControl);
    }

    #endregion
}
