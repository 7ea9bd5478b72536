/*
 * Finds a fitting on a standard connection block whose text or member name matches the given text.
 */
namespace Torrovio.RASL.Design.Services;

using System;
using global::RaltaRix.Automation.Design;
using global::RaltaRix.DynamicMembers;
using Torrovio.RaltaRix;

[ServiceAttribute(typeof(IFittingBlockResolutionService), ServiceType.Local, SupportedContainers.Automation)]
public class FittingBlockResolutionService : IFittingBlockResolutionService
{
    /// <summary>
    /// Body fittings are searched before header fittings. Each fitting is matched first by
    /// ActualText, then by member name, then by mutable-member alias, all exact and case-sensitive,
    /// and the first hit is returned. Blocks that are not standard return null, and null or blank
    /// arguments throw.
    /// </summary>
    public IFittingBlock GetFitting(IConnectionBlock block, string actualText)
    {
        if (block == null)
        {
            throw new ArgumentNullException(nameof(block));
        }

        if (string.IsNullOrWhiteSpace(actualText))
        {
            throw new ArgumentNullException(nameof(actualText));
        }

        if (block is not IStandardConnectionBlock standardConnectionBlock)
        {
            return null;
        }

        foreach (var fitting in standardConnectionBlock.GetBodyFittings())
        {
            if (fitting.ActualText == actualText)
            {
                return fitting;
            }

            if (fitting.DefaultMemberInfo?.Name == actualText)
            {
                return fitting;
            }

            if (fitting.DefaultMemberInfo is IMutableMember mutableMember &&
                mutableMember.AliasName == actualText)
            {
                return fitting;
            }
        }

        foreach (var fitting in standardConnectionBlock.GetHeaderFittings())
        {
            if (fitting.ActualText == actualText)
            {
                return fitting;
            }

            if (fitting.DefaultMemberInfo?.Name == actualText)
            {
                return fitting;
            }

            if (fitting.DefaultMemberInfo is IMutableMember mutableMember &&
                mutableMember.AliasName == actualText)
            {
                return fitting;
            }
        }

        return null;
    }
}
