/*
 * Asks the AI engine for a JSON array of test data sets that fit a method's non-out parameters,
 * and caches the cleaned reply per automator identity. Two hashtables share the same identity
 * keys. One holds the reply and the other holds a snapshot of every parameter's name and type.
 * GenerateTestData returns the cached reply until ParametersChanged finds the signature differs;
 * then it drops both entries and asks again. Removing a design component evicts its entries
 * through the handler subscribed in the constructor. Dispose unsubscribes and nulls both tables,
 * so the instance cannot be used afterwards.
 */
namespace Torrovio.AI.Design.Services
{
    using global::RaltaRix.Design;
    using Torrovio.AI.Design.Models;
    using Torrovio.AI.Services;
    using Torrovio.RaltaRix;
    using System;
    using System.Collections;
    using System.Linq;
    using System.Reflection;
    using System.Text.RegularExpressions;
    using DynamicMembers = global::RaltaRix.DynamicMembers;

    [Service(typeof(IAITestDataGenerationService), ServiceType.Transient, SupportedContainers.StudioCommand)]
    public class AITestDataGenerationService : IAITestDataGenerationService, IDisposable
    {
        private readonly IAIEngine mAiEngine;
        private IComponentIndexService mComponentIndexService;
        /// <summary>
        /// Cleaned reply text keyed by ComponentIdentity. Written only after a successful request.
        /// </summary>
        private Hashtable mTestData;
        /// <summary>
        /// Param[] snapshot keyed by the same identity as mTestData. Both are written and removed
        /// together, so a key in one is a key in the other.
        /// </summary>
        private Hashtable mParamInfos;

        public AITestDataGenerationService(IAIEngine aiEngine, IComponentIndexService componentIndexService)
        {
            mAiEngine = aiEngine;
            mComponentIndexService = componentIndexService;
            // Unsubscribed in Dispose.
            mComponentIndexService.DesignComponentRemoved += this.OnDesignComponentRemoved;
            mTestData = new Hashtable();
            mParamInfos = new Hashtable();
        }

        public void Dispose()
        {
            if (mComponentIndexService != null)
            {
                mComponentIndexService.DesignComponentRemoved -= this.OnDesignComponentRemoved;
                mComponentIndexService = null;
            }

            if (mTestData != null)
            {
                mTestData.Clear();
                mTestData = null;
            }

            if (mParamInfos != null)
            {
                mParamInfos.Clear();
                mParamInfos = null;
            }
        }

        public string GenerateTestData(ComponentIdentity automatorId, MethodInfo methodInfo, int numberOfSets, out string error)
        {
            if (ComponentIdentity.IsNullOrEmpty(automatorId))
            {
                throw new ArgumentNullException(nameof(automatorId));
            }

            if (methodInfo == null)
            {
                throw new ArgumentNullException(nameof(methodInfo));
            }

            if (numberOfSets <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(numberOfSets));
            }

            error = null;
            // True when the method has no parameters or only out parameters. For example, (out int
            // x) gets this error, while (int a, out int b) passes.
            if (!methodInfo.GetParameters().Any(p => !p.IsOut))
            {
                error = "Method does not have any parameter.";
                return string.Empty;
            }

            // The key is the identity alone. A later call with a different numberOfSets still gets
            // the earlier reply while the signature is unchanged.
            if (mTestData.ContainsKey(automatorId))
            {
                // The cast holds because SendRequestToAI stores a Param[] for every identity it
                // stores in mTestData.
                if (!ParametersChanged((Param[])mParamInfos[automatorId], methodInfo.GetParameters()))
                {
                    return (string)mTestData[automatorId];
                }

                mTestData.Remove(automatorId);
                mParamInfos.Remove(automatorId);
            }

            // On any failure SendRequestToAI leaves nothing cached, so the next call asks the
            // engine again.
            return SendRequestToAI(automatorId, methodInfo, numberOfSets, out error);
        }

        private string SendRequestToAI(ComponentIdentity automatorId, MethodInfo methodInfo, int numberOfSets, out string error)
        {
            // Dynamic methods are named by their alias, so the prompt uses the same name that the
            // parameter names are matched against.
            string methodName = (methodInfo is DynamicMembers.DynamicMethodInfo)
                ? ((DynamicMembers.DynamicMethodInfo)methodInfo).AliasName
                : methodInfo.Name;
            // For numberOfSets 3 and Add(int a, string b), the full prompt becomes "...3 sets of
            // test data for a function with name: Add and fields: a of type System.Int32, b of
            // type System.String. Have the json element names...".
            var promptQuery = $"Generate a json array with {numberOfSets} sets of test data for a function with name: {methodName} and fields: ";
            bool first = true;
            foreach (var par in methodInfo.GetParameters())
            {
                if (!par.IsOut)
                {
                    // The first flag adds ", " only between fields. Out parameters are skipped and
                    // do not consume the flag.
                    if (!first)
                    {
                        promptQuery += ", ";
                    }

                    var parName = par is DynamicMembers.DynamicParameterInfo
                        ? ((DynamicMembers.DynamicParameterInfo)par).AliasName
                        : par.Name;
                    promptQuery += $"{parName} of type {par.ParameterType.FullName}";
                    first = false;
                }
            }

            promptQuery += ". Have the json element names match the field names exactly.";

            // Sent to the engine along with the prompt. It repeats the prompt and names the model.
            var outputProperties = new
            {
                prompt = promptQuery,
                model = "gpt-4o"
            };

            var data = mAiEngine.GetCompletionResult(promptQuery, outputProperties, "generativeAI", out error);

            // some error received
            if (!string.IsNullOrWhiteSpace(error))
            {
                return string.Empty;
            }

            if (string.IsNullOrWhiteSpace(data))
            {
                error = "Empty result received from AI.";
                return string.Empty;
            }

            // The parsed text is treated as non-null from here on. The regex and Trim both
            // dereference it.
            data = mAiEngine.ParseResponseData(data);

            // Extracts the body of the first fenced block. Singleline lets . cross lines, and the
            // lazy groups stop at the first closing fence. For example, "```json\n[1]\n```"
            // becomes "[1]". A reply without fences is kept whole.
            var markdownRe = new Regex("```.*?\n(.*?)\n```", RegexOptions.Singleline);
            var markdownMatch = markdownRe.Match(data);
            if (markdownMatch.Success)
            {
                data = markdownMatch.Groups[1].Value;
            }

            // Only newlines and spaces are stripped from the ends. Tabs and carriage returns stay.
            data = data.Trim('\n', ' ');
            mTestData[automatorId] = data;
            
            // The snapshot covers all parameters, including out ones. This matches
            // ParametersChanged, which compares the full GetParameters array.
            var newParams = methodInfo.GetParameters();
            var store = new Param[newParams.Length];
            for (int i = 0; i < newParams.Length; i++)
            {
                var par = newParams[i];
                store[i] = new Param
                {
                    Name = par is DynamicMembers.DynamicParameterInfo
                        ? ((DynamicMembers.DynamicParameterInfo)par).AliasName
                        : par.Name,
                    Type = par.ParameterType
                };
            }

            mParamInfos[automatorId] = store;
            return data;
        }

        /// <summary>
        /// Compares by position: count first, then type, then name, using aliases for dynamic
        /// parameters. Reordering two parameters, or renaming an alias, counts as a change.
        /// </summary>
        private bool ParametersChanged(Param[] previousParams, ParameterInfo[] newParams)
        {
            if (previousParams.Length != newParams.Length)
            {
                return true;
            }

            for (int i = 0; i < previousParams.Length; i++)
            {
                var prevParam = previousParams[i];
                var newParam = newParams[i];
                if (prevParam.Type != newParam.ParameterType)
                {
                    return true;
                }

                var newName = newParam is DynamicMembers.DynamicParameterInfo
                    ? ((DynamicMembers.DynamicParameterInfo)newParam).AliasName
                    : newParam.Name;
                if (prevParam.Name != newName)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Called when design component is removed.
        /// </summary>
        /// <remarks>Handler function.</remarks>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event parameters</param>
        protected internal void OnDesignComponentRemoved(object sender, ComponentIdDictionaryEventArgs e)
        {
            // Hashtable.Remove on an absent key does nothing, so components with no cached data
            // are fine.
            if (e == null)
            {
                return;
            }

            mTestData.Remove(e.ComponentId);
            mParamInfos.Remove(e.ComponentId);
        }

        /// <summary>
        /// Name and type of one parameter as they were when the reply was cached.
        /// </summary>
        private class Param
        {
            public string Name { get; set; }

            public Type Type { get; set; }
        }
    }
}
