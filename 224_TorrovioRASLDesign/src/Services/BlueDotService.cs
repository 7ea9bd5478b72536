/*
 * Resolves dotted member expressions from automation syntax to the design-time component,
 * connection block, output port and member they refer to. The string entry points trim trailing
 * semicolons and split on dots outside double quotes. IsBlueDotReference then walks the segments
 * from the right, asking the identifier resolution service for the longest prefix that names a
 * component. TryResolveBlueDotMember and TryResolveEventBlockPort build on the same split, search
 * the session's blocks from newest to oldest for a matching block, and pick a data output port by
 * segment name. Initialize must run first, because every lookup reads the session it stores.
 */
namespace Torrovio.RASL.Design.Services;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text;
using global::RaltaRix.Automation;
using global::RaltaRix.Automation.Design;
using global::RaltaRix.Automation.Design.ConnectionBlocks;
using global::RaltaRix.Controls;
using global::RaltaRix.DynamicMembers;
using global::RaltaRix.Design;
using global::RaltaRix.Reflection;
using Torrovio.Core.ComponentServices;
using Torrovio.RaltaRix;
using Torrovio.RASL.Syntax;

[ServiceAttribute(typeof(IBlueDotService), ServiceType.Local, SupportedContainers.Automation)]
public class BlueDotService : IBlueDotService
{
    private readonly IComponentInfoService mComponentInfoService;
    private readonly IMemberService mMemberService;
    private readonly ISyntaxIdentifierResolutionService mSyntaxIdentifierResolutionService;
    private readonly IStaticMemberResolutionService mStaticMemberResolutionService;
    /// <summary>
    /// Set only by Initialize and read by every resolving method, so those methods depend on
    /// Initialize having been called.
    /// </summary>
    private IAutomationCreationSession mSession;

    public BlueDotService(
        ISyntaxIdentifierResolutionService syntaxIdentifierResolutionService,
        IComponentInfoService componentInfoService,
        IMemberService memberService,
        IStaticMemberResolutionService staticMemberResolutionService)
    {
        mComponentInfoService = componentInfoService;
        mMemberService = memberService;
        mSyntaxIdentifierResolutionService = syntaxIdentifierResolutionService;
        mStaticMemberResolutionService = staticMemberResolutionService;
    }

    public void Initialize(IAutomationCreationSession session)
    {
        // The session is stored before the inner service is initialized with it, so both work
        // against the same session that GetComponent later receives.
        mSession = session ?? throw new ArgumentNullException(nameof(session));
        this.mSyntaxIdentifierResolutionService.Initialize(this.mSession);
    }

    public bool IsBlueDotReference(string memberString, out ComponentIdentity connectableId)
    {
        // Null, empty or whitespace-only input throws here, while the array overload returns false
        // for a null array.
        if (string.IsNullOrWhiteSpace(memberString))
        {
            throw new ArgumentNullException(nameof(memberString));
        }

        var memberTrimmed = memberString.Trim();
        // Input such as "(Ns.Type) Comp.Port.Value;" becomes "Comp.Port.Value;". Without this step
        // the cast's dot and closing parenthesis would end up inside the first segments.
        var memberWithoutLeadingCast = StripLeadingCastPrefix(memberTrimmed);

        // Only trailing semicolons are trimmed, so "Comp.Port.Value;" splits into ["Comp", "Port",
        // "Value"].
        var memberStringParts = SplitMemberParts(memberWithoutLeadingCast.TrimEnd(';'));
        return IsBlueDotReference(memberStringParts, out connectableId);
    }

    public bool IsBlueDotReference(string[] memberStringParts, out ComponentIdentity connectableId)
    {
        connectableId = null;
        // At least a component, a member on it and a member of that member are needed, so
        // "Comp.Value" returns false without any lookup.
        if (memberStringParts == null || memberStringParts.Length < 3)
        {
            return false;
        }

        IComponent blueDotComponent = null;
        // Becomes true once the walk has moved left past a "Result" segment or past a candidate
        // that resolved to nothing. Until then, a nested connectable host found at a candidate is
        // rejected.
        bool firstSegmentIgnored = false;
        // Walking from the right makes the longest matching prefix win. For ["A","B","C"], the
        // candidates are "A.B.C", then "A.B", then "A".
        for (int i = memberStringParts.Length - 1; i >= 0; i--)
        {
            if (memberStringParts[i] == "Result")
            {
                firstSegmentIgnored = true;
                continue;
            }

            // Parentheses are stripped only to test whether anything is left. A segment like "(x)"
            // yields an empty name and is skipped, while the lookup below joins the raw segments
            // with their parentheses.
            var componentName = StripParentheses(memberStringParts[i]);
            if (!string.IsNullOrWhiteSpace(componentName))
            {
                // Take(i + 1) joins segments 0 through i, so at i = 1 the candidate for
                // ["A","B","C"] is "A.B".
                var potentialComponentName =
                    string.Join(".", memberStringParts.Take(i + 1));
                blueDotComponent = this.mSyntaxIdentifierResolutionService.GetComponent(
                    this.mSession.Designer.Automator, potentialComponentName);

                /*If this is an initialized connectable hosted member, it is likely an assignment within the <Name>_Calculator method
                * The literal text of the component name in the syntax may match a connectable that just happens to have the same name
                * This may be less than ideal, but functionally the designer behavior matches */
                if (blueDotComponent is IConnectableHost connectableHostChild
                    && connectableHostChild.ParentConnectableHost != null
                    && !firstSegmentIgnored)
                {
                    blueDotComponent = null;
                    continue;
                }

                if (blueDotComponent != null)
                {
                    break;
                }

                // Reached only when the candidate resolved to nothing. A nested host found further
                // left is accepted after this.
                firstSegmentIgnored = true;
            }
        }

        if (blueDotComponent == null)
        {
            return false;
        }

        // A component counts only if it has a non-empty unique id. When false is returned below,
        // connectableId still holds that empty id.
        connectableId = this.mComponentInfoService.GetUniqueId(blueDotComponent);
        if (ComponentIdentity.IsNullOrEmpty(connectableId))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Removes a leading parenthesized prefix only when its contents look like a dotted type name,
    /// and trims the whitespace after it. The caller has already rejected blank input and trimmed
    /// it, so index 0 exists.
    /// </summary>
    private static string StripLeadingCastPrefix(string memberString)
    {
        if (memberString[0] != '(')
        {
            return memberString;
        }

        int i = 0;
        int n = memberString.Length;
        int depth = 0;
        int castClose = -1;
        // Depth counting finds the parenthesis that closes the first one. For "(A.B(x)) y" the
        // inner text is "A.B(x)", which is rejected as a type name, so the input comes back
        // unchanged.
        for (int k = i; k < n; k++)
        {
            char c = memberString[k];
            if (c == '(')
            {
                depth++;
            }
            else if (c == ')')
            {
                depth--;
                if (depth == 0)
                {
                    castClose = k;
                    break;
                }
            }
        }

        // castClose stays -1 when the first parenthesis is never closed, as in "(A.B x", and the
        // input is returned unchanged.
        if (castClose <= i)
        {
            return memberString;
        }

        var inner = memberString.Substring(i + 1, castClose - i - 1);
        if (!IsLikelyTypeName(inner))
        {
            return memberString;
        }

        var rest = memberString.Substring(castClose + 1);
        return rest.TrimStart();
    }

    /// <summary>
    /// A dot is required, so "(int) x" keeps its prefix. Besides letters and digits, only dots,
    /// underscores, backticks, brackets, commas and whitespace are allowed, which admits forms like
    /// "List`1[System.Int32]".
    /// </summary>
    private static bool IsLikelyTypeName(string candidate)
    {
        if (string.IsNullOrWhiteSpace(candidate))
        {
            return false;
        }

        if (!candidate.Contains('.'))
        {
            return false;
        }

        foreach (char c in candidate)
        {
            if (!char.IsLetterOrDigit(c) && c != '.' && c != '_' && c != '`' && c != '[' && c != ']' && c != ',' && !char.IsWhiteSpace(c))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// For "Comp.Port.Member", finds the block for Comp, the output data port named by the
    /// second-to-last segment, and the member named by the last segment. Unlike the string overload
    /// of IsBlueDotReference, no leading cast is stripped here.
    /// </summary>
    public bool TryResolveBlueDotMember(
        string memberString,
        MemberTypes memberType,
        out IConnectionPort blueDotPort,
        out MemberInfo blueDotMember)
    {
        if (string.IsNullOrWhiteSpace(memberString))
        {
            throw new ArgumentNullException(nameof(memberString));
        }

        blueDotPort = null;
        blueDotMember = null;

        var memberStringParts = SplitMemberParts(memberString.TrimEnd(';'));
        if (!IsBlueDotReference(memberStringParts, out var componentId))
        {
            return false;
        }

        // Both indexes are in range because IsBlueDotReference already required three segments.
        var parentBlueDotMember = StripParentheses(memberStringParts[^2]);
        var childBlueDotMember = StripParentheses(memberStringParts[^1]);

        //These are sometimes actual connectable components, and sometimes just syntax
        //The components are used to get connection blocks
        this.mSyntaxIdentifierResolutionService.ParseIdentifier(new IdentifierSyntax(memberString), out var versionId, out _);
        if (versionId == null)
        {
            versionId = ComponentIdentity.Empty;
        }

        IConnectionBlock connectionBlock = null;
        var blocks = this.mSession.GetBlocks().ToList();
        // The search runs from newest to oldest, so the most recently added matching block wins.
        for (int i = blocks.Count - 1; i >= 0; i--)
        {
            if (blocks[i].Connectable.InstanceUniqueId == versionId
                && blocks[i].ConnectableUniqueId == componentId)
            {
                //ParameterBlock and ListBlock and LabelBlock
                //This is an extra safety check for the above if
                var memberInfo = blocks[i].Connectable.MemberInfo;
                // Blocks without MemberInfo need an extra match. A param host must define a
                // parameter named by the port segment, and a ListLoop needs that segment to equal
                // TYPED_ITEM. Any other such block is accepted as is.
                if (memberInfo == null)
                {
                    if (blocks[i].Connectable is IParamHost paramHost)
                    {
                        if (paramHost.GetParameter(parentBlueDotMember) == null)
                        {
                            continue;
                        }
                    }
                    else if (blocks[i].Connectable is ListLoop listLoop
                             && parentBlueDotMember != listLoop.TYPED_ITEM)
                    {
                        continue;
                    }
                }

                connectionBlock = blocks[i];
                break;
            }
        }

        if (connectionBlock == null)
        {
            return false;
        }

        // The first choice is an output data port whose name is the second-to-last segment.
        blueDotPort = connectionBlock.GetPorts()
            .FirstOrDefault(p =>
                p.IsDataPort
                && p.InputPort == false
                && p.MemberName == parentBlueDotMember
            );

        //Entry and Exit Point
        if (blueDotPort == null && connectionBlock is IEntryPointBlock)
        {
            // For an entry point, the port is an input on the last exit point block among all
            // session blocks, whichever component it belongs to. With no exit block the method
            // returns false.
            var ports = blocks.LastOrDefault(b => b is IExitPointBlock)?.GetPorts();
            if (ports == null)
            {
                return false;
            }

            blueDotPort = ports.FirstOrDefault(p =>
                p.IsDataPort
                && p.InputPort
                && p.MemberName == parentBlueDotMember
            );
        }

        //Label
        if (blueDotPort == null && connectionBlock.ConnectableHost is LabelHost)
        {
            // Label ports carry a leading underscore, so "Lbl.Value.X" looks for a port named
            // "_Value".
            blueDotPort = connectionBlock.GetPorts()
                .FirstOrDefault(p =>
                    p.IsDataPort
                    && p.InputPort == false
                    && p.MemberName == "_" + parentBlueDotMember
                );
        }

        //Event
        if (blueDotPort == null
            && (connectionBlock.ConnectableHost.ParentConnectableHost is ConnectableEvent
                || connectionBlock.ConnectableHost.ParentConnectableHost is EntryPoint
                || connectionBlock.ConnectableHost.ParentConnectableHost is LabelHost))
        {
            // Under an event, entry point or label host, the port is named by the last segment.
            // The member is then looked up on the connectable's instance type instead of on the
            // port's data type. If no port is found, the method ends at the null check below.
            blueDotPort = connectionBlock.GetPorts()
                .FirstOrDefault(p =>
                    p.IsDataPort
                    && !p.InputPort
                    && p.MemberName == childBlueDotMember
                );

            if (blueDotPort != null)
            {
                blueDotMember = this.mMemberService.GetMember(childBlueDotMember, memberType, connectionBlock.Connectable.InstanceType).FirstOrDefault();
                return blueDotMember != null;
            }
        }

        if (blueDotPort == null)
        {
            return false;
        }

        // Otherwise the last segment is looked up on the port's data type, and the first of any
        // several matches is used.
        blueDotMember = this.mMemberService.GetMember(childBlueDotMember, memberType, blueDotPort.DataType).FirstOrDefault();

        if (blueDotMember == null)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// For "Source.Event.Property", resolves everything except the last segment to an event block
    /// and returns its output data port named Property. No leading cast is stripped here.
    /// </summary>
    public bool TryResolveEventBlockPort(string memberString, out IConnectionPort eventPort)
    {
        eventPort = null;

        if (string.IsNullOrWhiteSpace(memberString))
        {
            throw new ArgumentNullException(nameof(memberString));
        }

        var memberStringParts = SplitMemberParts(memberString.TrimEnd(';'));
        if (memberStringParts.Length < 3)
        {
            return false;
        }

        // For ["Btn","Click","Sender"] this gives "Btn.Click", which is then parsed as an
        // identifier.
        var memberWithoutProperty = string.Join(".", memberStringParts.Take(memberStringParts.Length - 1));
        var resolved = this.mSyntaxIdentifierResolutionService.ParseIdentifier(
            new IdentifierSyntax(memberWithoutProperty), out ComponentIdentity componentId, out var _, out IComponent resolvedComponent);

        var eventName = StripParentheses(memberStringParts[^2]);
        var propertyName = StripParentheses(memberStringParts[^1]);
        var blocks = this.mSession.GetBlocks().ToList();

        IConnectionBlock eventBlock;
        // When no component resolves, the prefix is tried as a static event "Type.Event". The
        // declaring type found then selects among blocks that have no instance.
        if (resolvedComponent == null)
        {
            var resolvedStatic = this.mStaticMemberResolutionService.TryGetStaticMembers(
                memberWithoutProperty, MemberTypes.Event, out var declaringType, out _, out _);
            if (resolvedStatic)
            {
                eventBlock = this.FindEventBlock(blocks, eventName, declaringType: declaringType);
            }
            else
            {
                return false;
            }
        }
        else
        {
            // A resolved component still yields false when parsing failed or its id is empty.
            if (!resolved || ComponentIdentity.IsNullOrEmpty(componentId))
            {
                return false;
            }

            eventBlock = this.FindEventBlock(blocks, eventName, componentId);
        }

        if (eventBlock == null)
        {
            return false;
        }

        eventPort = eventBlock.GetPorts()
            .FirstOrDefault(p =>
                p.IsDataPort
                && p.InputPort == false
                && p.MemberName == propertyName);

        return eventPort != null;
    }

    /// <summary>
    /// Scans from newest to oldest and considers event blocks only. With a declaringType, a block
    /// must have an empty instance id and a MemberInfo declared on exactly that type. Otherwise its
    /// instance id must equal componentId. In both cases the member name must equal eventName
    /// exactly.
    /// </summary>
    private IConnectionBlock FindEventBlock(List<IConnectionBlock> blocks, string eventName, ComponentIdentity componentId = null, Type declaringType = null)
    {
        var useDeclaringType = declaringType != null;

        for (int i = blocks.Count - 1; i >= 0; i--)
        {
            if (!(blocks[i].Connectable is IConnectableEvent))
            {
                continue;
            }

            if (useDeclaringType)
            {
                if (!ComponentIdentity.IsNullOrEmpty(blocks[i].Connectable.InstanceUniqueId))
                {
                    continue;
                }
            }
            else
            {
                if (blocks[i].Connectable.InstanceUniqueId != componentId)
                {
                    continue;
                }
            }

            var blockMemberInfo = blocks[i].Connectable.MemberInfo;
            if (blockMemberInfo == null || blockMemberInfo.Name != eventName)
            {
                continue;
            }

            if (useDeclaringType)
            {
                if (blockMemberInfo.DeclaringType != declaringType)
                {
                    continue;
                }
            }

            return blocks[i];
        }

        return null;
    }

    /// <summary>
    /// Cuts at the first '(', so "Run(a)" becomes "Run" and "(x)" becomes an empty string. Null or
    /// empty input is returned as is.
    /// </summary>
    private static string StripParentheses(string memberName)
    {
        if (string.IsNullOrEmpty(memberName))
        {
            return memberName;
        }

        int parenIndex = memberName.IndexOf('(');
        if (parenIndex < 0)
        {
            return memberName;
        }

        return memberName.Substring(0, parenIndex);
    }

    /// <summary>
    /// Splits a string on '.' characters, but treats double-quoted segments as atomic units.
    /// For example: @"GetType().Assembly.GetCustomAttribute<DataServicesMappingNamespaceAttribute>(Assembly)?.Namespace"
    /// becomes: ["GetType()", "Assembly", "GetCustomAttribute<DataServicesMappingNamespaceAttribute>(Assembly)?", "Namespace"]
    /// </summary>
    /// <param name="memberString">The string to split.</param>
    /// <returns>An array of segments split by '.' outside of double-quoted sections.</returns>
    private static string[] SplitMemberParts(string memberString)
    {
        // The result is never an empty array: empty input yields one element holding that same
        // value, and "A..B" yields an empty middle segment.
        if (string.IsNullOrEmpty(memberString))
        {
            return new[] { memberString };
        }

        var segments = new List<string>();
        var currentSegment = new StringBuilder();
        bool inQuotes = false;

        for (int i = 0; i < memberString.Length; i++)
        {
            char c = memberString[i];

            // The backslash and the character after it are both copied, so an escaped quote does
            // not end the quoted section.
            if (c == '\\' && inQuotes && i + 1 < memberString.Length)
            {
                // Handle escaped characters inside quotes
                currentSegment.Append(c);
                currentSegment.Append(memberString[++i]);
            }
            else if (c == '"')
            {
                inQuotes = !inQuotes;
                currentSegment.Append(c);
            }
            else if (c == '.' && !inQuotes)
            {
                // Split on '.' only when outside quotes
                segments.Add(currentSegment.ToString());
                currentSegment.Clear();
            }
            else
            {
                currentSegment.Append(c);
            }
        }

        // Add the final segment
        segments.Add(currentSegment.ToString());

        return segments.ToArray();
    }
}
