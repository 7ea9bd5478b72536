/*
 * Picks which overload of a named method a RASL call binds to, working either from parsed call
 * syntax (FindBestOverload) or from an already-built method block and its links
 * (FindBestOverloadForConnectedBlock). Both paths narrow the candidates by name and return early
 * when only one remains. Otherwise they describe each argument as a ParameterInputInfo holding an
 * inferred type, an optional literal value and a not-connected flag. GetBestOverload then turns
 * each candidate into a MethodCandidate, scores it against those inputs with ScoreMethodCandidate,
 * and keeps the highest score. The class holds no state beyond its two injected services, so calls
 * can arrive in any order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Torrovio.Core.Services;
using Torrovio.RaltaRix;
using Torrovio.RASL.Design.SyntaxProcessors;
using Torrovio.RASL.Syntax;
using RaltaRix;
using RaltaRix.Automation.Design;
using RaltaRix.Automation.Design.ConnectionBlocks;
using RaltaRix.Design;
using RaltaRix.DynamicMembers;
using RaltaRix.Reflection;

namespace Torrovio.RASL.Design.Services
{
    [Service(typeof(IMethodOverloadFinder), ServiceType.Design, SupportedContainers.RaltaRix | SupportedContainers.Studio)]
    public class MethodOverloadFinder : IMethodOverloadFinder
    {
        #region Fields

        /// <summary>
        /// Supplies the entry point method of a design component and looks up properties by name on
        /// a connectable when argument types are inferred.
        /// </summary>
        private readonly IMemberService mMemberService;
        /// <summary>
        /// Decides whether an argument type can be coerced to a parameter type, and performs trial
        /// conversions of literal values during scoring.
        /// </summary>
        private readonly ITypeConversionService mTypeConversionService;

        #endregion

        #region Constructor

        public MethodOverloadFinder(IMemberService memberService, ITypeConversionService typeConversionService)
        {
            mMemberService = memberService;
            mTypeConversionService = typeConversionService;
        }

        #endregion

        #region IMethodOverloadFinder Members

        /// <summary>
        /// Returns null when no candidate carries the name, or when several do and there is no
        /// parameter list to choose between them. comp may be null, in which case the entry point
        /// check is skipped.
        /// </summary>
        public MethodInfo FindBestOverload(IEnumerable<MethodInfo> candidateMethods, ParameterListSyntax paramListSyntax,
            IComponent comp, string methodName, IAutomationCreationSession session,
            ISyntaxProcessorHelper syntaxProcessorHelper)
        {
            if (candidateMethods == null)
                throw new ArgumentNullException("candidateMethods");
            if (session == null)
                throw new ArgumentNullException("session");
            if (syntaxProcessorHelper == null)
                throw new ArgumentNullException("syntaxProcessorHelper");
            if (string.IsNullOrWhiteSpace(methodName))
                throw new ArgumentNullException("methodName");

            // Prefer an entry point method, if one exists, as this proxies a block with multiple overloads
            IDesignComponent designComp = comp as IDesignComponent;
            // An entry point method wins before any name or parameter matching, so
            // candidateMethods is never consulted for such a component.
            if (designComp != null)
            {
                MethodInfo entryMethod = mMemberService.GetEntryPointMethod(designComp);
                if (entryMethod != null)
                    return entryMethod;
            }

            // Materialised once because the candidates are filtered up to twice below.
            var methodsList = candidateMethods.ToList();

            //make sections backwards compatible
            var valuesWithSpacesInTheNames = methodsList.Where(m => m.Name == methodName).ToList();
            // When no name matches exactly, the name is decoded with RaslMemberNameEncoder and
            // compared against both the method name and, for IMutableMember methods, the
            // AliasName.
            if (valuesWithSpacesInTheNames.Count == 0)
            {
                string spaceMethodName = RaslMemberNameEncoder.Decode(methodName);
                valuesWithSpacesInTheNames = methodsList.Where(m => m.Name == spaceMethodName || (m is IMutableMember && ((IMutableMember)m).AliasName == spaceMethodName)).ToList();
                if (valuesWithSpacesInTheNames.Count == 0)
                {
                    return null;
                }
            }
            
            var filteredMethodsList = valuesWithSpacesInTheNames; ;

            // If there is only one method to choose from, then there is no need to do anything else
            if (filteredMethodsList.Count == 1)
            {
                // A single name match is returned without checking that the arguments fit it.
                return filteredMethodsList[0];
            }

            // Several overloads with no parameter list cannot be told apart, so null is returned.
            if (paramListSyntax == null)
                return null;

            // Get parameter type info
            var paramInputInfos = new List<ParameterInputInfo>();
            List<Syntax.Syntax> paramList = paramListSyntax.Parameters.ToList();
            for (int i = 0; i < paramList.Count; i++)
            {
                // Every argument starts as object with no value and the not-connected flag false.
                // Each branch below refines it and continues, and any syntax kind that no branch
                // matches keeps this default.
                ParameterInputInfo info = new ParameterInputInfo { InputType = typeof(object) };
                paramInputInfos.Add(info);

                // A null literal keeps InputType object and a null value, so scoring matches it
                // exactly only to an object parameter and never attempts a trial conversion for
                // it.
                if (paramList[i] is NullLiteralSyntax)
                {
                    info.InputValue = null;
                    continue;
                }

                // block param
                LiteralSyntax literalSyntax = paramList[i] as LiteralSyntax;
                if (literalSyntax != null)
                {
                    // The literal value is kept so ScoreMethodCandidate can try converting it,
                    // which rejects overloads whose parameter type cannot hold this particular
                    // value.
                    info.InputType = literalSyntax.LiteralType;
                    info.InputValue = literalSyntax.Value;
                    continue;
                }

                // not connected
                if (paramList[i] is NotConnectedSyntax)
                {
                    // Flagged rather than typed; when this is the last argument of a params
                    // overload, the scorer skips it instead of matching its type.
                    info.NonConnectedOrSet = true;
                    continue;
                }

                //  We need to get the actual block to get the port count, otherwise we will not
                //  be able to tell if the parameter is a params array parameter as no port exists on
                //  the block for this parameter.
                IConnectionBlock actualBlock = session.GetBlock(paramList[i]);

                // A parameter reference takes the ParamType of the fitting whose alias equals the
                // identifier. SingleOrDefault throws if two fittings share that alias, and a name
                // with no matching fitting falls back to object.
                ParameterIdentifierSyntax pid = paramList[i] as ParameterIdentifierSyntax;
                if (pid != null)
                {
                    IParamBlock paramBlock = actualBlock as IParamBlock;
                    if (paramBlock == null)
                        throw new ApplicationException("Expected ParamBlock for ParameterIdentifierSyntax");
                    var paramName = ((TokenSyntax)pid.ParameterIdentifier).Value;
                    IParamFitting fitting = paramBlock.GetFittings().SingleOrDefault(f => ((DynamicParameterInfo)f.ParamInfo).AliasName == paramName);
                    Type inputType = fitting == null ? typeof(object) : fitting.ParamType;
                    info.InputType = inputType;
                    continue;
                }

                IdentifierSyntax id = paramList[i] as IdentifierSyntax;
                if (id != null)
                {
                    // The child syntax is processed to obtain the block that supplies this
                    // argument's value.
                    IConnectionBlock returnBlock = syntaxProcessorHelper.ProcessChildSyntax(paramList[i]);

                    // If the processed block is the one the session already holds for this syntax,
                    // the type is read from the property named by the data reference processor;
                    // otherwise it comes from the property behind the returned block's
                    // connectable.
                    if (actualBlock == returnBlock)
                    {
                        //  This is only true if we created a connection because of the literal
                        IDataReferenceSyntaxProcessor returnTypeProcessor = session.GetProcessor(id) as IDataReferenceSyntaxProcessor;
                        string name = returnTypeProcessor.GetDataMemberName(paramList[i]);
                        // Only the first member found is used, and a missing or non-property
                        // member leaves the argument typed as object.
                        PropertyInfo returnProperty = mMemberService.GetMember(name, MemberTypes.Property, returnBlock.Connectable).FirstOrDefault() as PropertyInfo;
                        Type inputType = returnProperty == null ? typeof(object) : returnProperty.PropertyType;
                        info.InputType = inputType;
                        continue;
                    }

                    // A returned block whose connectable member is not a property leaves the
                    // argument typed as object.
                    PropertyInfo connectableProperty = returnBlock?.Connectable?.MemberInfo as PropertyInfo;
                    if (connectableProperty != null)
                    {
                        info.InputType = connectableProperty.PropertyType;
                        continue;
                    }
                }
            }

            return GetBestOverload(paramInputInfos, filteredMethodsList);
        }

        /// <summary>
        /// The running best starts at -1 and must be exceeded, so a candidate scoring -1 is never
        /// selected; if every candidate scores -1, the result is null.
        /// </summary>
        private MethodInfo GetBestOverload(IList<ParameterInputInfo> paramInputInfos, IEnumerable<MethodInfo> methodInfos)
        {
            int bestMatchScore = -1;
            MethodCandidate bestMatchMethod = null;

            foreach (MethodInfo methodInfo in methodInfos)
            {
                MethodCandidate methodCandidate = CreateMethodCandidate(methodInfo);
                int matchScore = ScoreMethodCandidate(methodCandidate, paramInputInfos);

                // The comparison is strictly greater, so among equal non-params scores the
                // earliest candidate in the list is kept.
                if (matchScore > bestMatchScore)
                {
                    bestMatchScore = matchScore;
                    bestMatchMethod = methodCandidate;
                }
                else if (matchScore == bestMatchScore && bestMatchMethod != null && bestMatchMethod.IsParams)
                {
                    bestMatchMethod = methodCandidate;
                }
            }

            return bestMatchMethod?.MethodInfo;
        }

        /// <summary>
        /// Each argument earns 3 for an exact type match and 1 when its type converts and any
        /// literal value actually converts. A trailing not-connected argument on a params overload
        /// earns 2 once, and any mismatch returns -1. For example, inputs (int 5, string "a") score
        /// 6 against Foo(int, string) and 4 against Foo(double, string) when int converts to
        /// double.
        /// </summary>
        private int ScoreMethodCandidate(MethodCandidate candidate, IList<ParameterInputInfo> paramInputInfos)
        {
            int score = 0;
            int inputParamCount = paramInputInfos.Count;


            // Fewer arguments than stored parameter types is rejected. Because the params element
            // type is stored as the last entry, a params overload still needs at least one
            // argument in that position.
            if (inputParamCount < candidate.ParameterTypes.Count)
                return -1;

            // Extra arguments are allowed only for params overloads, where they map onto
            // ParamsElementType.
            if (inputParamCount > candidate.ParameterTypes.Count && !candidate.IsParams)
                return -1;

            for (int i = 0; i < inputParamCount; i++)
            {
                ParameterInputInfo inputTypeInfo = paramInputInfos[i];

                // Check for params array, and if this is the last parameter and it is unset or not connected then we
                // just skip it
                if (i == inputParamCount - 1 && candidate.IsParams && inputTypeInfo.NonConnectedOrSet)
                {
                    // Ends scoring with +2 without type-checking this argument. At earlier
                    // positions, or on non-params overloads, a not-connected argument is scored
                    // like any other input, as object.
                    score += 2;
                    break;
                }

                // ElementAtOrDefault yields null past the stored types, which happens only for a
                // params overload given more arguments than stored types.
                Type paramType = candidate.ParameterTypes.ElementAtOrDefault(i);

                // Check if this is a params overload
                if (paramType == null)
                {
                    paramType = candidate.ParamsElementType;
                }

                // If this parameter is the same type as the input, then we have a better match than just matching on number of parameters
                if (paramType == inputTypeInfo.InputType)
                {
                    score += 3;
                    continue;
                }

                // otherwise the input type may be coercible to the method parameter type, we just need to discover if this is the case
                if (mTypeConversionService.CanConvert(inputTypeInfo.InputType, paramType))
                {
                    // A failing trial conversion of the literal rejects the whole overload with
                    // -1, even though the types were reported as convertible.
                    if (inputTypeInfo.InputValue != null)
                    {
                        try
                        {
                            // The converted result is discarded; only whether the conversion
                            // throws matters.
                            mTypeConversionService.ConvertTo(inputTypeInfo.InputValue, paramType, false);
                        }
                        catch (Exception)
                        {
                            score = -1;
                            break;
                        }
                    }

                    score++;
                    continue;
                }

                // This parameter is not convertable to the method parameter type so this is not a candidate method
                score = -1;
                break;
            }

            return score;
        }

        /// <summary>
        /// Builds the type list used for scoring. Out parameters are dropped, and the first
        /// remaining parameter of an extension method is skipped as the receiver. A ParamArray
        /// parameter contributes its element type as the final entry and ends the list, so M(this
        /// Foo f, string s, params int[] xs) gives [string, int] with IsParams true.
        /// </summary>
        private MethodCandidate CreateMethodCandidate(MethodInfo methodInfo)
        {
            MethodCandidate candidate = new MethodCandidate { MethodInfo = methodInfo };
            int offset = methodInfo.IsDefined(typeof(System.Runtime.CompilerServices.ExtensionAttribute), false) ? 1 : 0;
            var parameterInfos = methodInfo.GetParameters().Where(p => !p.IsOut).Skip(offset).ToArray();
            for (int i = 0; i < parameterInfos.Length; ++i)
            {
                ParameterInfo parameterInfo = parameterInfos[i];
                // Any parameter after a ParamArray parameter is ignored because of the break.
                if (parameterInfo.IsDefined(typeof(ParamArrayAttribute)))
                {
                    candidate.IsParams = true;
                    candidate.ParamsElementType = parameterInfo.ParameterType.GetElementType();
                    candidate.ParameterTypes.Add(candidate.ParamsElementType);
                    break;
                }
                candidate.ParameterTypes.Add(parameterInfo.ParameterType);
            }
            return candidate;
        }

        /// <summary>
        /// Unlike FindBestOverload, names are matched exactly against the method block's own
        /// member, with no entry point or decoded-name fallback. Argument types come from links
        /// into the block's body fittings rather than from processing child syntax.
        /// </summary>
        public MethodInfo FindBestOverloadForConnectedBlock(IEnumerable<MethodInfo> candidateMethods,
            ParameterListSyntax paramListSyntax, IStandardConnectionBlock methodBlock, IAutomationCreationSession session,
            ISyntaxProcessorHelper syntaxProcessorHelper)
        {
            if (candidateMethods == null)
                throw new ArgumentNullException("candidateMethods");

            if (syntaxProcessorHelper == null)
                throw new ArgumentNullException("syntaxProcessorHelper");

            if (paramListSyntax == null)
                throw new ArgumentNullException("paramListSyntax");

            if (methodBlock == null)
                throw new ArgumentNullException("methodBlock");

            if (session == null)
                throw new ArgumentNullException("session");

            var filteredMethodsList = candidateMethods.Where(m => m.Name == methodBlock.Connectable.MemberInfo.Name).ToList();

            // If there is only one method to choose from, then there is no need to do anything else
            if (filteredMethodsList.Count == 0)
                return null;
            // A single name match is returned without checking the arguments against it.
            if (filteredMethodsList.Count == 1)
                return filteredMethodsList[0];

            // Get parameter type info
            var paramInputInfos = new List<ParameterInputInfo>();
            List<Syntax.Syntax> paramList = paramListSyntax.Parameters.ToList();
            // Fittings pair with arguments by position, so there must be at least one fitting per
            // argument; extra fittings are ignored.
            List<IFittingBlock> blockFittings = methodBlock.GetBodyFittings().ToList();
            if (blockFittings.Count < paramList.Count)
                throw new SyntaxException("Method blocks has fewer parameter fittings that expected parameters.");

            for (int i = 0; i < paramList.Count; ++i)
            {
                ParameterInputInfo info = new ParameterInputInfo { InputType = typeof(object) };
                paramInputInfos.Add(info);

                // block param
                LiteralSyntax literalSyntax = paramList[i] as LiteralSyntax;
                if (literalSyntax != null)
                {
                    // The literal value is kept for the same trial conversion performed in
                    // FindBestOverload.
                    info.InputType = literalSyntax.LiteralType;
                    info.InputValue = literalSyntax.Value;
                    continue;
                }

                // A non-literal argument takes the data type of the port at the start of the
                // fitting's first incoming link. Any other case, including a fitting without an
                // in-port, is flagged as not connected and keeps type object.
                IFittingBlock fBlock = blockFittings[i];
                if (fBlock.InPort != null)
                {
                    var link = fBlock.InPort.IncomingLinks.FirstOrDefault();
                    if (link?.FromConnectionPort != null)
                    {
                        info.InputType = link.FromConnectionPort.DataType;
                        continue;
                    }
                }

                info.NonConnectedOrSet = true;
            }

            return GetBestOverload(paramInputInfos, filteredMethodsList);
        }

        #endregion

        #region ParameterInputInfo Class

        /// <summary>
        /// Describes one call argument as ScoreMethodCandidate sees it; the list holds one instance
        /// per argument, in argument order.
        /// </summary>
        private class ParameterInputInfo
        {
            /// <summary>
            /// Defaults to object when nothing more specific can be inferred.
            /// </summary>
            public Type InputType { get; set; }

            /// <summary>
            /// Set only from literal syntax; when it is non-null, the scorer trial-converts it to
            /// the parameter type.
            /// </summary>
            public object InputValue { get; set; }

            /// <summary>
            /// Indicates that this is not a connection block, or it hasn't had a value assigned, or it is a params array
            /// which is not assigned a value
            /// </summary>
            public bool NonConnectedOrSet { get; set; }
        }

        #endregion

        #region MethodCandidate Class

        /// <summary>
        /// Reflection summary of one overload, filled by CreateMethodCandidate.
        /// </summary>
        private class MethodCandidate
        {
            public MethodInfo MethodInfo { get; set; }

            /// <summary>
            /// Positional types with out parameters and any extension receiver removed; for a
            /// params overload, the last entry is the params element type.
            /// </summary>
            public List<Type> ParameterTypes { get; } = new List<Type>();

            public bool IsParams { get; set; }

            /// <summary>
            /// Element type of the ParamArray parameter, used for arguments beyond the stored
            /// positions; null when IsParams is false.
            /// </summary>
            public Type ParamsElementType { get; set; }
        }

        #endregion
    }
}
