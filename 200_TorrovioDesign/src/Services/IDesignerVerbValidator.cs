/*
 * Declares a check that a DesignerVerb is valid for the design component with the given identity.
 */
using System.ComponentModel.Design;
using RaltaRix.Design;

namespace Torrovio.Design.Services;

public interface IDesignerVerbValidator
{
    bool IsValid(DesignerVerb verb, ComponentIdentity designComponentId);
}
