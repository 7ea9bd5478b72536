/*
 * Resolves a member reference to an existing or newly created connection block in the designer
 * session, then applies any cast written in the syntax to the matching method parameter prototype.
 * InternalProcessSyntax tries a chain of lookups in fixed order, each only if the earlier ones
 * found nothing: a direct block match, then a method block by name, then a BlueDot member that
 * adds a new block, then a BlueDot connectable id match, then the last segment of a dotted member
 * name, and finally a later method invoke assignment in the enclosing function body. If all of
 * these fail, it throws. GetDataMemberName gives the last dotted segment for data links.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Linq;
using System.Reflection;
using RaltaRix.Automation;
using RaltaRix.Automation.Design;
using RaltaRix.Automation.Design.ConnectionBlocks;
using RaltaRix.Design;
using RaltaRix.Reflection;
using Torrovio.RaltaRix;
using Torrovio.RASL.Design.Services;
using Torrovio.RASL.Syntax;

namespace Torrovio.RASL.Design.SyntaxProcessors;

using Syntax = Torrovio.RASL.Syntax.Syntax;

/// <summary>
/// Provides access to the <see cref="InvokeReferenceSyntaxProcessor"/> class
/// </summary>
[Service(typeof(IInvokeReferenceSyntaxProcessor), SupportedContainers = SupportedContainers.All)]
public class InvokeReferenceSyntaxProcessor : BaseSyntaxProcessor<InvokeReferenceSyntax>, IInvokeReferenceSyntaxProcessor
{
    /// <summary>
    /// Turns the CastTypeName written in the syntax into a Type; a null result means no cast is
    /// applied.
    /// </summary>
    private readonly ICastTypeResolutionService mCastTypeResolutionService;

    public InvokeReferenceSyntaxProcessor(IMemberService memberService, ICastTypeResolutionService castTypeResolutionService)
        : base(memberService)
    {
        mCastTypeResolutionService = castTypeResolutionService;
    }

    /// <inheritdoc />
    protected internal override IConnectionBlock InternalProcessSyntax(InvokeReferenceSyntax invokeReferenceSyntax)
    {
        // The component identity and member name produced here drive every block-matching lookup
        // below.
        SyntaxIdentifierResolutionService.ParseIdentifier(invokeReferenceSyntax.Identifier, out ComponentIdentity compId,
                                                          out string memberName);
        // Every lookup uses LastOrDefault, so the most recently added matching block wins.
        IEnumerable<IConnectionBlock> blocks = Session.GetBlocks();

        bool isBlueDotReference = BlueDotService.IsBlueDotReference(invokeReferenceSyntax.ToString(), out ComponentIdentity? connectableId);
        // A BlueDot reference whose parameter identifier contains a dot is treated as a method not
        // yet placed, so the direct block match is skipped.
        bool isFutureBlueDotMethod = isBlueDotReference && (invokeReferenceSyntax.ParameterIdentifier).Value.Contains('.');
        IConnectionBlock? foundBlock = isFutureBlueDotMethod
                                           ? null
                                           : blocks.LastOrDefault(b =>
                                                                      BlockLinkHelperService.BlockMatches(b, compId,
                                                                       memberName));

        // Only for non-BlueDot references, fall back to a method block whose MethodName equals the
        // member name.
        if (foundBlock == null && !isBlueDotReference)
        {
            foundBlock = blocks.LastOrDefault(b =>
                                                  b is IToDoMethodBlock methodBlock &&
                                                  methodBlock.MethodName == memberName);
        }

        // An identifier ending in ")" requests a method, for example "Run()"; one such as "Text"
        // requests a property.
        MemberTypes requestedControlType = invokeReferenceSyntax.ParameterIdentifier.Value.EndsWith(")") ? MemberTypes.Method : MemberTypes.Property;

        // Try resolve via BlueDot first
        if (foundBlock == null && BlueDotService.TryResolveBlueDotMember(invokeReferenceSyntax.ToString(),
                                                                         requestedControlType, out IConnectionPort? port,
                                                                         out MemberInfo? memberInfo))
        {
            // Unlike the other lookups, this path adds a new block to the designer rather than
            // finding an existing one.
            foundBlock = Session.Designer.AddBlockFromBlueDot(port!, memberInfo!);

            // Must be the first reference of this method and direct in body
            if (invokeReferenceSyntax.Parent is BodySyntax)
            {
                BlockLinkHelperService.CreateExecutionLink(Session.LastExecutingBlock!, foundBlock, invokeReferenceSyntax);
            }
        }

        if (foundBlock == null && isBlueDotReference)
        {
            // A BlueDot reference that did not resolve as a member is matched by the connectable
            // id parsed earlier.
            foundBlock = blocks.LastOrDefault(b => b.ConnectableUniqueId == connectableId);
        }

        if (foundBlock == null && memberName is not null && memberName.Contains('.')) // Last resort for previously supported crappy css invokes.
        {
            // Only the last segment is retried, for example "a.b.Run" becomes "Run", and the
            // shortened memberName is also what the deferred lookup below receives.
            string[] members = memberName.Split('.');
            memberName = members[members.Length - 1];
            foundBlock = blocks.LastOrDefault(b => BlockLinkHelperService.BlockMatches(b, compId, memberName));
        }

        if (foundBlock == null)
        {
            foundBlock = TryProcessDeferredMethodInvoke(invokeReferenceSyntax, compId, memberName);
        }

        if (foundBlock == null)
        {
            throw new ApplicationException($"Could not find method block for syntax: {invokeReferenceSyntax}");
        }

        // Runs on every resolved block; it returns early when the syntax carries no resolvable
        // cast.
        SetCastTypeOnParameterPrototype(foundBlock, invokeReferenceSyntax.ParameterIdentifier);

        return foundBlock;
    }

    /// <inheritdoc />
    public string GetDataMemberName(Syntax syntax)
    {
        // For example, "param.m1.Exists" yields "Exists".
        ProcessParamAndFinalMemberNames((InvokeReferenceSyntax)syntax, out string paramName, out string finalMemberName);
        return finalMemberName;
    }

    private void ProcessParamAndFinalMemberNames(InvokeReferenceSyntax invokeReferenceSyntax, out string paramName,
                                                 out string finalMemberName)
    {
        string[] memberParts = invokeReferenceSyntax.ParameterIdentifier.Value.Split('.');

        // A single segment fills both outputs, for example "Value". Otherwise "param.m1.Exists"
        // gives paramName "m1" and finalMemberName "Exists", and earlier segments are ignored.
        if (memberParts.Length == 1)
        {
            paramName = memberParts[0];
            finalMemberName = memberParts[0];
        }
        else
        {
            paramName = memberParts[memberParts.Length - 2];
            finalMemberName = memberParts[memberParts.Length - 1];
        }
    }

    /// <summary>
    /// If this invoke has a cast in syntax, we need to set this on the blocks PropertyPrototype using
    /// PropertyDisplayName as the property name
    /// </summary>
    /// <param name="block">Block</param>
    /// <param name="parameterIdentifier">Parameter Identifier Syntax</param>
    private void SetCastTypeOnParameterPrototype(IConnectionBlock block, IdentifierSyntax parameterIdentifier)
    {
        // The cast name sits on the parent InvokeReferenceSyntax; if the parent is not one,
        // castTypeName is null.
        string? castTypeName = (parameterIdentifier.Parent as InvokeReferenceSyntax)?.CastTypeName;
        Type? castType = mCastTypeResolutionService.ResolveCastType(castTypeName);

        if (castType == null)
        {
            return;
        }

        // Only the first method prototype that has parameter prototypes is considered.
        MemberPrototype? methodPrototype = block?.Connectable?.MemberPrototypes?.ToList()
                                                ?.FirstOrDefault(p => p.MemberType == MemberTypes.Method &&
                                                                      p.Signature?.ParameterPrototype != null);

        if (methodPrototype is null)
        {
            return;
        }

        // The second-to-last segment is the name matched against the method's parameters.
        ProcessParamAndFinalMemberNames((InvokeReferenceSyntax)parameterIdentifier.Parent!, out string paramName, out _);

        foreach (ParameterPrototype? prototype in methodPrototype.Signature.ParameterPrototype)
        {
            // The match is ordinal and case-sensitive, and only the first matching parameter
            // receives the cast.
            if (string.Equals(prototype.ParamName, paramName, StringComparison.Ordinal))
            {
                // The assembly-qualified name is stored when available, otherwise the full name.
                prototype.CastTypeName = castType.AssemblyQualifiedName ?? castType.FullName;
                break;
            }
        }
    }

    /// <summary>
    /// Handles the case where the LIMBO compiler places a method invoke on param.Child before
    /// declaring the method invoke block itself (e.g. param.m1.Accessible.Exists = true).
    /// In this case we locate the deferred MethodInvoke assignment in the parent function body,
    /// process it as a CSS syntax processor, and then re-look up the resulting block.
    /// </summary>
    private IConnectionBlock? TryProcessDeferredMethodInvoke(InvokeReferenceSyntax invokeReferenceSyntax,
                                                               ComponentIdentity compId, string memberName)
    {
        // Find the parent ParameterizedFunctionSyntax
        ParameterizedFunctionSyntax? parentFunction = null;
        Syntax? node = invokeReferenceSyntax.Parent;

        // Walks up the ancestors to the nearest ParameterizedFunctionSyntax; a reference outside
        // any function yields null.
        while (node != null)
        {
            if (node is ParameterizedFunctionSyntax fs)
            {
                parentFunction = fs;
                break;
            }

            node = node.Parent;
        }

        if (parentFunction == null)
        {
            return null;
        }

        // Find the index of the direct child of the body that contains this reference
        int myIndex = -1;
        node = invokeReferenceSyntax;
        // Climbs from the reference itself until reaching the node that is a direct entry of the
        // function body. Only statements after that position are searched.
        while (node != null)
        {
            int idx = parentFunction.Body.SyntaxParts.IndexOf(node);
            if (idx >= 0)
            {
                myIndex = idx;
                break;
            }

            node = node.Parent;
        }

        if (myIndex < 0)
        {
            return null;
        }

        // Scan forward for a MethodInvoke assignment targeting this reference
        for (int i = myIndex + 1; i < parentFunction.Body.SyntaxParts.Count; i++)
        {
            // Only assignments whose right side is a method invoke can create the missing block.
            if (parentFunction.Body.SyntaxParts[i] is not AssignmentSyntax assignSyntax)
            {
                continue;
            }

            if (assignSyntax.Right is not MethodInvokeSyntax methodInvoke)
            {
                continue;
            }

            SyntaxIdentifierResolutionService.ParseIdentifier(methodInvoke.Identifier, out ComponentIdentity invokeCompId, out string invokeMethodName);

            // Both the component identity and the method name must match, the name compared
            // ordinally.
            if (invokeCompId != compId || !string.Equals(invokeMethodName, memberName, StringComparison.Ordinal))
            {
                continue;
            }

            // Deferred method invoke found - process it now as a CSS syntax processor
            ISyntaxProcessor? invokeProcessor = Session.GetProcessor(methodInvoke);
            // Processing adds the block to the session; with no processor for the invoke, nothing
            // is added and the lookup below still runs.
            invokeProcessor?.ProcessSyntax(methodInvoke);

            // Blocks are read again so the newly added block is visible. If there is still no
            // match, the scan continues with later assignments.
            IEnumerable<IConnectionBlock> blocks = Session.GetBlocks();
            IConnectionBlock? newFoundBlock = blocks.LastOrDefault(b =>
                                                                       BlockLinkHelperService.BlockMatches(b, compId, memberName));

            if (newFoundBlock != null)
            {
                return newFoundBlock;
            }
        }

        // Returning null leaves InternalProcessSyntax to throw its "Could not find method block"
        // exception.
        return null;
    }
}
