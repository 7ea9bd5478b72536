/*
 * Lists the design components that have assisted sign-on enabled, and reads a named property of
 * one of them as a typed value.
 */
using System.Collections.Generic;
using RaltaRix.Design;

namespace RaltaRix.ApplicationFramework.AssistedSignOn;

public interface IAssistedSignOnDesignComponentResolver
{
    IEnumerable<IDesignComponent> GetAsoEnabledDesignComponents();

    T GetDesignComponentProperty<T>(IDesignComponent designComponent, string propertyName);
}
