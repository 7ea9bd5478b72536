/*
 * Declares the queries made against an automated application. They build an application model from
 * event timeouts and an optional last-event time, resolve targets by id string, and highlight
 * elements from a JSON description. They also read control type configuration, candidate metadata,
 * container names and bounding rectangles.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Torrovio.RaltaRix.Models.Application;
using Torrovio.RaltaRix.Models.ControlTypes;

namespace RaltaRix.Adapters;

public interface IAutopilotInfoProvider
{
    ApplicationModel GetApplicationModel(int lastCompellingEventTimeout, int maxIdleTimeout, DateTime? lastAutomationEvent = null);

    ITargetBase GetTargetById(string idString);

    bool WaitForVisibility();

    ITechnologyControlTypeConfig GetControlTypeConfig();

    bool TryHighlightElement(string idString, string highlightJson);

    bool TryUnHighlightElement(string idString);

    Dictionary<string, object> GetCandidateElementMetadata();

    string GetControlContainerName(ControlModel controlModel);

    bool GetControlBoundingRectangle(string idString, out Rectangle boundingRectangle);
}
