/*
 * Maps between fittings on connection blocks and the member names used in syntax. For dynamic
 * properties the alias serves as the name, and for other members the member's own name does.
 */
namespace Torrovio.RASL.Design.Services;

using System;
using global::RaltaRix.Automation.Design;
using global::RaltaRix.DynamicMembers;
using Torrovio.RaltaRix;

[ServiceAttribute(typeof(IFittingHelperService), ServiceType.Local, SupportedContainers.Automation)]
public class FittingHelperService : IFittingHelperService
{
    /// <summary>
    /// GetFittingName returns AliasName for a DynamicPropertyInfo. Every other fitting is named by
    /// DefaultMemberInfo.Name.
    /// </summary>
    public string GetFittingName(IFittingBlock fittingBlock)
    {
        if (fittingBlock == null)
        {
            throw new ArgumentNullException(nameof(fittingBlock));
        }

        if (fittingBlock.DefaultMemberInfo is DynamicPropertyInfo dynamicProp)
        {
            return dynamicProp.AliasName;
        }

        return fittingBlock.DefaultMemberInfo.Name;
    }

    /// <summary>
    /// Body fittings are searched before header fittings, and the first match wins. Ordinary member
    /// names are compared ignoring case, while aliases and ActualText must match exactly, so
    /// "value" matches a member named Value but not an alias "Value".
    /// </summary>
    public IFittingBlock GetFitting(IStandardConnectionBlock block, string memberName)
    {
        if (block == null)
        {
            throw new ArgumentNullException(nameof(block));
        }

        // Only null or empty names throw. A whitespace name is searched like any other.
        if (string.IsNullOrEmpty(memberName))
        {
            throw new ArgumentNullException(nameof(memberName));
        }

        foreach (IFittingBlock fitting in block.GetBodyFittings())
        {
            if (!(fitting.DefaultMemberInfo is DynamicPropertyInfo) &&
                fitting.DefaultMemberInfo != null &&
                fitting.DefaultMemberInfo.Name.Equals(memberName, StringComparison.OrdinalIgnoreCase))
            {
                return fitting;
            }

            if (fitting.DefaultMemberInfo is DynamicPropertyInfo dynProp && dynProp.AliasName == memberName)
            {
                return fitting;
            }

            //For Parameter block the actual text is parameter name, so it needs to be handled differently
            if (fitting.ActualText == memberName)
            {
                return fitting;
            }
        }

        foreach (IFittingBlock fitting in block.GetHeaderFittings())
        {
            // Unlike the body loop, dynamic properties are not excluded here, so a dynamic
            // property's underlying Name can also match while ignoring case.
            if (fitting.DefaultMemberInfo != null &&
                fitting.DefaultMemberInfo.Name.Equals(memberName, StringComparison.OrdinalIgnoreCase))
            {
                return fitting;
            }

            if (fitting.DefaultMemberInfo is DynamicPropertyInfo dynProp && dynProp.AliasName == memberName)
            {
                return fitting;
            }

            //For Parameter block the actual text is parameter name, so it needs to be handled differently
            if (fitting.ActualText == memberName)
            {
                return fitting;
            }
        }

        return null;
    }
}
