/*
 * Turns a parsed method-invocation syntax node into a connection block on the design surface.
 * InternalProcessSyntax tries each way of resolving the target in turn: a block already recorded
 * for this syntax, a jump, a static member, a pending to-do method block, a blue-dot member, and
 * finally a method on the identified component or one of its sub-properties. When nothing matches,
 * it builds an invalid-member or to-do method block instead. Once a block exists, it fills in LINQ
 * query data, wires parameters, applies the best overload and cast type, links execution under
 * use-key parents and applies pending use keys. The helper must be initialized with the current
 * session before its other calls are made.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using RaltaRix.Automation;
using RaltaRix.Automation.Design;
using RaltaRix.Automation.Design.ConnectionBlocks;
using RaltaRix.Design;
using RaltaRix.DynamicMembers;
using RaltaRix.Reflection;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Query;
using Torrovio.RASL.Syntax;
using Torrovio.RASL.Design.Services;

namespace Torrovio.RASL.Design.SyntaxProcessors
{
    [RaltaRix.Service(typeof(IMethodInvokeProcessor), ServiceType.Regular, SupportedContainers.Design)]
    public class MethodInvokeProcessor: BaseSyntaxProcessor<MethodInvokeSyntax>, IMethodInvokeProcessor
    {
        /// <summary>
        /// Collaborators injected through the constructor; none are reassigned after construction.
        /// </summary>
        private readonly IStaticMemberResolutionService mStaticMemberResolutionService;
        private readonly IMethodOverloadFinder mMethodOverloadFinder;
        private readonly IMethodInvokeProcessorHelper mMethodInvokeProcessorHelper;
        private readonly IInvalidMemberBlockFactory mInvalidMemberBlockFactory;
        private readonly global::RaltaRix.DynamicMembers.IMemberChangeService mMemberChangeService;
        private readonly ILinqConditionParser mLinqConditionParser;
        private readonly IUseKeyRestorationService mUseKeyRestorationService;

        public MethodInvokeProcessor(
            IMemberService memberService,
            IStaticMemberResolutionService staticMemberResolutionService,
            IMethodOverloadFinder methodOverloadFinder,
            IMethodInvokeProcessorHelper methodInvokeProcessorHelper,
            IInvalidMemberBlockFactory invalidMemberBlockFactory,
            global::RaltaRix.DynamicMembers.IMemberChangeService memberChangeService,
            ILinqConditionParser linqConditionParser,
            IUseKeyRestorationService useKeyRestorationService)
            : base(memberService)
        {
            mStaticMemberResolutionService = staticMemberResolutionService;
            mMethodOverloadFinder = methodOverloadFinder;
            mMethodInvokeProcessorHelper = methodInvokeProcessorHelper;
            mInvalidMemberBlockFactory = invalidMemberBlockFactory;
            mMemberChangeService = memberChangeService;
            mLinqConditionParser = linqConditionParser;
            mUseKeyRestorationService = useKeyRestorationService;
        }

        protected internal override IConnectionBlock InternalProcessSyntax(MethodInvokeSyntax methodInvokeSyntax)
        {
            // A syntax already in the session's list was processed earlier, so its existing block
            // is returned instead of creating a duplicate.
            if (Session.GetSyntaxList().Contains(methodInvokeSyntax))
            {
                return Session.GetBlock(methodInvokeSyntax);
            }

            // The helper works against the current session, so it is initialized on every call
            // before any of its Process or Apply methods run.
            mMethodInvokeProcessorHelper.Initialize(Session, SyntaxProcessorHelper, BlockLinkHelperService);

            ComponentIdentity componentUId;
            string memberName;
            IComponent component;
            // Splits the identifier into component identity, member name and component; a null
            // component means the identifier names no component.
            SyntaxIdentifierResolutionService.ParseIdentifier(methodInvokeSyntax.Identifier, out componentUId, out memberName, out component);

            if (component is null)
            {
                // Without a component the identifier may name a jump target; a non-null block ends
                // processing here, otherwise resolution falls through to the other lookups.
                IConnectionBlock jumpBlock = mMethodInvokeProcessorHelper.ProcessJump(methodInvokeSyntax, memberName);

                if (jumpBlock is not null)
                {
                    return jumpBlock;
                }
            }

            IConnectionBlock block = null;
            MethodInfo method = null;
            bool isInvalid = false;
            IEnumerable<MethodInfo> methods = null;
            Type staticType;
            IEnumerable<MemberInfo> staticMembers;
            string className;

            // First attempt: treat the identifier token text as a static method reference.
            // staticType and className from this call are also consulted when a replacement block
            // is chosen further down.
            if (mStaticMemberResolutionService.TryGetStaticMembers(((TokenSyntax)methodInvokeSyntax.Identifier).Value, MemberTypes.Method, out staticType, out staticMembers, out className))
            {
                methods = staticMembers.Cast<MethodInfo>();
                // With several static overloads the finder picks one against the call's
                // parameters, using the first candidate's name; a single candidate is taken
                // directly.
                method = methods.Count() > 1
                    ? mMethodOverloadFinder.FindBestOverload(methods, methodInvokeSyntax.Parameters, null, methods.FirstOrDefault()!.Name, Session, SyntaxProcessorHelper)
                    : methods.FirstOrDefault();
                block = Session.Designer.CreateBlockForStatic(staticType, method);
            }
            else
            {
                // Otherwise reuse a to-do method block the session already holds for this
                // identifier text.
                IConnectionBlock toDoMethodBlock = Session.GetToDoMethodBlock(((TokenSyntax)methodInvokeSyntax.Identifier).Value);

                if (toDoMethodBlock is not null)
                {
                    block = toDoMethodBlock;
                }
            }

            if (block is null)
            {
                //check for blueDot
                if (BlueDotService.TryResolveBlueDotMember(((TokenSyntax)methodInvokeSyntax.Identifier).Value, MemberTypes.Method, out var blueDotPath, out var blueDotMember))
                {
                    // A blue-dot member gets its block from the designer, and the candidate list
                    // becomes just that member, so later overload application has a single option.
                    block = Session.Designer.AddBlockFromBlueDot(blueDotPath, blueDotMember);
                    method = blueDotMember as MethodInfo;
                    methods = new[] { method! };
                }
                else
                {
                    if (component is null)
                    {
                        // No component was parsed, so the block recorded for this syntax supplies
                        // it; if there is no such block, processing cannot continue and throws.
                        block = Session.GetBlock(methodInvokeSyntax);

                        if (block is null)
                        {
                            throw new ApplicationException($"Could not find block associated with syntax: {methodInvokeSyntax}");
                        }

                        component = block.Connectable;
                    }

                    // Initialized because both are read later even when memberName is null and
                    // IsSubProperty is never called.
                    string subPropertyClassName = String.Empty;
                    string subMemberName = String.Empty;

                    if (memberName != null)
                    {
                        PropertyInfo property;
                        // For a sub-property the candidate methods come from the property's type,
                        // otherwise from the component itself; the overload finder then matches on
                        // subMemberName.
                        if (SyntaxIdentifierResolutionService.IsSubProperty(component, memberName, out property, out subPropertyClassName, out subMemberName))
                        {
                            methods = MemberService.GetMethods(property.PropertyType, MemberFlags.None);
                        }
                        else
                        {
                            methods = MemberService.GetMethods(component, MemberFlags.None);
                        }

                        method = mMethodOverloadFinder.FindBestOverload(methods, methodInvokeSyntax.Parameters, component, subMemberName, Session, SyntaxProcessorHelper);
                    }

                    if (method == null)
                    {
                        // A static type with a class name yields an invalid-member block tied to
                        // that type, with an empty component identity.
                        if (staticType != null && className != null)
                        {
                            block = mInvalidMemberBlockFactory.CreateInvalidMemberBlock(Session, ComponentIdentity.Empty, staticType, className, MemberTypes.Method);
                            isInvalid = true;
                        }
                        else if (component == block?.Connectable && componentUId == null)
                        {
                            block = Session.Designer.CreateToDoMethodBlock(subMemberName, "Method '" + subMemberName + "' needs to be implemented", CreateTodoMethodInfo(subMemberName, methodInvokeSyntax.Parameters));
                        }
                        else
                        {
                            // Any other unresolved case becomes an invalid-member block for the
                            // component; isInvalid then prevents overload application below.
                            block = mInvalidMemberBlockFactory.CreateInvalidMemberBlock(Session, componentUId, component, memberName, MemberTypes.Method);
                            isInvalid = true;
                        }
                    }
                    else
                    {
                        // A method was found: a block on the surface whose connectable has the
                        // parsed component identity and whose first member prototype matches is
                        // reused rather than adding another.
                        foreach (IConnectionBlock mem in Session.Designer.GetBlocks())
                        {
                            if (mem.Connectable !=null && (mem.Connectable.InstanceUniqueId == componentUId))
                            {
                                MemberPrototype prototype = mem.Connectable.MemberPrototypes.ToList().FirstOrDefault();
                                if (prototype != null && prototype.Matches(blueDotMember, true))
                                {
                                    block = mem;
                                    break;
                                }
                            }
                        }

                        if (block == null)
                        {
                            // No reusable block exists, so a component block is created for the
                            // method, carrying the sub-property class name (empty when not a
                            // sub-property).
                            block = Session.Designer.CreateComponentBlock(component, method, subPropertyClassName);
                        }
                    }
                }
            }

            // Any creation call that yields null makes the whole invocation produce no block, and
            // the remaining wiring is skipped.
            if (block is null)
            {
                return null;
            }

            // Runs for every block; for connectables that are not LINQ methods it returns without
            // changes.
            SetLinqQueryString(block, methodInvokeSyntax);

            IStandardConnectionBlock standardBlock = block as IStandardConnectionBlock;
            if (standardBlock is not null)
            {
                //Since LINQ handles the condition argument separately we should not add the standard RASL params when the method isLinqMethod
                if (!IsLinqMethodBlock(block))
                {
                    mMethodInvokeProcessorHelper.ProcessStandardConnectionBlockParameters(methodInvokeSyntax, standardBlock);
                }
                // Overload application is skipped for invalid blocks and when no candidate list
                // was gathered, as with to-do blocks; its return value replaces the current block.
                if (!isInvalid && methods != null)
                {
                    block = mMethodInvokeProcessorHelper.ApplyBestOverload(Session, standardBlock, methodInvokeSyntax, methods, SyntaxProcessorHelper);
                }
            }
            else
            {
                // Non-standard blocks need a concrete MethodInfo to map their parameters, so its
                // absence is raised as an error.
                if (method is null)
                {
                    throw new ApplicationException($"No methodInfo for non-standard block. Syntax: {methodInvokeSyntax}");
                }

                mMethodInvokeProcessorHelper.ProcessConnectionBlockParameters(methodInvokeSyntax, method, block);
            }

            mMethodInvokeProcessorHelper.SetCastReturnTypeOnMethodPrototype(block, methodInvokeSyntax.CastTypeName);

            // Under a use-key parent the block is attached to the execution flow only if no
            // execution link already enters it, coming from the last executing block or else the
            // nearest ancestor block.
            if (methodInvokeSyntax.Parent is UseKeySyntax)
            {
                bool hasExeLink = block.IncomingLinks.Any(l => l.IsExecutionLink);
                if (!hasExeLink)
                {
                    IConnectionBlock prevBlock = Session.LastExecutingBlock ?? GetNearestAncestorBlock(methodInvokeSyntax);
                    if (prevBlock is not null)
                    {
                        BlockLinkHelperService.CreateExecutionLink(prevBlock, block, methodInvokeSyntax);
                    }
                }
            }

            // Every pending use key registered under this syntax's text is consumed and applied in
            // turn; the loop ends when none remain, leaving this block as the last use-key block.
            while (Session.TryConsumePendingUseKey(methodInvokeSyntax.ToString(), out UseKeySyntax pendingUseKey))
            {
                mUseKeyRestorationService.ApplyUseKeyToBlock(block, pendingUseKey, SyntaxProcessorHelper);
                Session.LastUseKeyBlock = block;
            }

            return block;
        }

        /// <summary>
        /// Method invocations always expose their output under the data member name Result,
        /// whatever syntax is passed.
        /// </summary>
        public string GetDataMemberName(Torrovio.RASL.Syntax.Syntax syntax)
        {
            return "Result";
        }

        /// <summary>
        /// Builds a void signature for a to-do block with one object-typed in-parameter per call
        /// argument; two arguments give param1 and param2 at positions 0 and 1, and no argument
        /// list gives an empty parameter array.
        /// </summary>
        private DynamicMethodInfo CreateTodoMethodInfo(string methodName, ParameterListSyntax parameterList)
        {
            if (parameterList?.Parameters == null)
            {
                return new DynamicMethodInfo(methodName, new DynamicParameterInfo[0], typeof(void))
                {
                    BlockTypeName = "RaltaRix.Automation.Design.ConnectionBlocks.ToDoMethodBlock"
                };
            }

            var parameters = new DynamicParameterInfo[parameterList.Parameters.Count()];
            for (int i = 0; i < parameterList.Parameters.Count(); i++)
            {
                parameters[i] = new DynamicParameterInfo($"param{i + 1}", typeof(object), isIn: true, isOut: false, i);
            }

            return new DynamicMethodInfo(methodName, parameters, typeof(void))
            {
                BlockTypeName = "RaltaRix.Automation.Design.ConnectionBlocks.ToDoMethodBlock"
            };
        }

        /// <summary>
        /// Populates the block's LinqMethodInfo object by parsing the Query lambda parameter.
        /// Lambda parameter declarations (e.g. x => x.Name == "test", string test = "abc") are stored
        /// in the Parameters collection first, preserving name and type; default values are then applied to the block.
        /// </summary>
        private void SetLinqQueryString(IConnectionBlock block, MethodInvokeSyntax methodInvokeSyntax)
        {
            // Only connectables that are LINQ methods are touched; a null block also returns here.
            var connectable = block?.Connectable as IConnectableMethod;
            if (connectable == null || !connectable.IsLinqMethod)
            {
                return;
            }
            // The query text comes from the body of the first lambda argument when there is one,
            // else from the first string-literal argument; a lambda whose body is not a string
            // literal ends processing.
            var lambdaParameter = methodInvokeSyntax.Parameters?.Parameters?.OfType<LambdaExpressionSyntax>().FirstOrDefault();
            var stringLiteral = lambdaParameter != null
                ? lambdaParameter.Body as StringLiteralSyntax
                : methodInvokeSyntax.Parameters?.Parameters?.OfType<StringLiteralSyntax>().FirstOrDefault();
            if (stringLiteral == null)
            {
                //otherwise skip this... may be that the linq method parameter is just a TODO member or some other pattern in the future
                return;
            }
            var queryString = stringLiteral.Value?.ToString();

            // A blank or whitespace-only query leaves the block unchanged.
            if (string.IsNullOrWhiteSpace(queryString))
            {
                return;
            }

            //update the LinqyQueryMethodInfo (which will be pulled into the MemberPrototype when connecting)
            if (connectable.LinqMethodInfo == null)
            {
                connectable.LinqMethodInfo = new Torrovio.RaltaRix.LinqMethodInfo();
            }

            // Store lambda parameter declarations (name and type) into Parameters upfront,
            // so referenced parameters (e.g. "test") resolve later
            if (lambdaParameter != null)
            {
                // Cleared first so that processing the same block again replaces the previous
                // declarations instead of appending duplicates.
                connectable.LinqMethodInfo.Parameters.Clear();
                foreach (var parameterDeclaration in lambdaParameter.ParameterDeclarations)
                {
                    connectable.LinqMethodInfo.Parameters.Add(new Parameter
                    {
                        Name = parameterDeclaration.ParameterName.Value,
                        TypeName = parameterDeclaration.ParameterTypeName.Value,
                    });
                }
            }

            //let's grab the actual LinqQueryMethodInfo from the block
            var memberPrototype = block.Connectable?.MemberPrototypes?.ToList()?.FirstOrDefault(p => p.MemberType == MemberTypes.Method && p.MatchingMember is ILinqQueryMethodInfo);
            // The query text and declared parameters go onto the prototype's matching member;
            // dynamic member providers are then notified that this member changed.
            ILinqQueryMethodInfo queryInfo = memberPrototype?.MatchingMember as ILinqQueryMethodInfo;
            if (queryInfo != null)
            {
                queryInfo.QueryString = queryString;
                queryInfo.UpdateParameters(connectable.LinqMethodInfo.Parameters);
                if (connectable is IDynamicMemberProvider)
                {
                    mMemberChangeService.OnMemberChanged(memberPrototype!.MatchingMember, connectable.UniqueId, (IDynamicMemberProvider)connectable);
                }
            }

            connectable.LinqMethodInfo.Query = queryString;
            // Defaults are applied only for lambda arguments, after the parameter list has been
            // rebuilt.
            if (lambdaParameter != null)
            {
                RestoreLambdaParameterDefaults(block, lambdaParameter);
            }
            // Conditions are parsed against the declared parameters; when the parser returns none,
            // the count falls back to a text scan, so the reported count is never below one.
            var conditions = mLinqConditionParser.Parse(queryString, connectable.LinqMethodInfo.Parameters);
            connectable.LinqMethodInfo.Conditions = conditions;

            var conditionCount = conditions.Count > 0 ? conditions.Count : CountConditions(queryString);

            UpdateLinqConditionDescription(block, conditionCount);
        }

        /// <summary>
        /// Shows the condition count as the default value of the query fitting, in the singular
        /// only for exactly one: 1 gives "1 condition", 3 gives "3 conditions". Non-standard blocks
        /// are left alone.
        /// </summary>
        private static void UpdateLinqConditionDescription(IConnectionBlock block, int conditionCount)
        {
            if (block is not IStandardConnectionBlock standardBlock)
            {
                return;
            }

            string description = conditionCount == 1
                ? $"{conditionCount} condition"
                : $"{conditionCount} conditions";

            standardBlock.SetFittingsDefaultValue("query", description);
        }

        /// <summary>
        /// Scans for separators outside double-quoted text, where a backslash skips the next
        /// character so an escaped quote does not close the string. For a == "x&amp;&amp;y"
        /// &amp;&amp; b || c, the quoted &amp;&amp; is ignored and two separators give 3; an empty
        /// query gives 1.
        /// </summary>
        private static int CountConditions(string queryString)
        {
            // Count top-level '&&' and '||' occurrences (condition separators), skipping any inside quoted strings
            int count = 0;
            bool inString = false;
            for (int i = 0; i < queryString.Length; i++)
            {
                if (inString && queryString[i] == '\\' && i + 1 < queryString.Length)
                {
                    i++; // skip escaped character
                    continue;
                }
                if (queryString[i] == '"')
                {
                    inString = !inString;
                    continue;
                }
                if (inString)
                {
                    continue;
                }
                if (i + 1 < queryString.Length)
                {
                    if ((queryString[i] == '&' && queryString[i + 1] == '&') || (queryString[i] == '|' && queryString[i + 1] == '|'))
                    {
                        count++;
                        i++; // skip the second character
                    }
                }
            }
            return count + 1; // N separators = N+1 conditions
        }

        /// <summary>
        /// Each lambda parameter declaration with a default value becomes a data assignment on the
        /// block under that parameter's name; declarations without defaults are skipped.
        /// </summary>
        private void RestoreLambdaParameterDefaults(IConnectionBlock block, LambdaExpressionSyntax lambdaParameter)
        {
            foreach (var declaration in lambdaParameter.ParameterDeclarations)
            {
                if (declaration.DefaultValue is not null)
                {
                    SyntaxProcessorHelper.ProcessDataAssignment(block, declaration.ParameterName.Value, declaration.DefaultValue, false);
                }
            }
        }

        /// <summary>
        /// Same test as the guard in SetLinqQueryString; a null block or non-method connectable
        /// gives false.
        /// </summary>
        private static bool IsLinqMethodBlock(IConnectionBlock block)
        {
            var connectable = block?.Connectable as IConnectableMethod;
            return connectable != null && connectable.IsLinqMethod;
        }
    }
}
