/*
 * Declares test-readiness helpers for an automator: a default value for a given Type, whether it
 * can be tested and has an entry point, and which startup component ids it has along with an
 * adapter flag.
 */
using System;
using System.Collections.Generic;
using RaltaRix.Automation;
using RaltaRix.Design;

namespace Torrovio.Design.Services;

public interface IAutomationTestHelper
{
    object GetDefaultValue(Type type);
    bool CanTest(IAutomator automator, out bool hasEntryPoint, out string errorMessage);
    /// <summary>
    /// This overload adds allowEvents, so the caller decides whether events count toward
    /// testability; the shorter overload takes no such choice from the caller.
    /// </summary>
    bool CanTest(IAutomator automator, bool allowEvents, out bool hasEntryPoint, out string errorMessage);
    IEnumerable<ComponentIdentity> GetStartupIds(IAutomator automator, out bool hasAdapter);
}
