/*
 * Maintains a session's durable memory, which is a caller-owned list of key/value writes that
 * these methods change in place. It appends writes handed in by the caller and appends a
 * synthesized signature of an automation's entry point. It also turns the list into a string
 * through the injected serializer. The service keeps no session state of its own.
 */
using System.Collections.Generic;
using System.Linq;
using RaltaRix.Automation;
using RaltaRix.DynamicMembers;
using RaltaRix.Utils.Extensions;
using Torrovio.Autopilot.Design.ResponseModels;
using Torrovio.RaltaRix;
using Torrovio.Shared;

namespace Torrovio.Autopilot.Design.Services
{
    /// <summary>
    /// Service for managing durable memory operations within the Autopilot
    /// design environment.
    /// </summary>
    [Service(typeof(IDurableMemoryService))]
    public class DurableMemoryService : IDurableMemoryService
    {
        /// <summary>
        /// Every synthesized signature is written under this one key, so repeated calls add
        /// separate writes that share the key.
        /// </summary>
        private const string AUTOMATION_SIGNATURES_KEY = "automationSignatures";
        private readonly ISerializerService mSerializerService;

        /// <summary>
        /// Initializes a new instance of the <see cref="DurableMemoryService"/> class.
        /// </summary>
        /// <param name="serializerService">The serializer service used to convert local durable memory to and from json strings.</param>
        public DurableMemoryService(ISerializerService serializerService)
        {
            mSerializerService = serializerService;
        }

        /// <inheritdoc/>
        public string Serialize(IList<DurableMemoryWrite> durableMemory)
        {
            // Null and empty input both give an empty string rather than the serializer's form of
            // an empty list.
            if (durableMemory == null || durableMemory.Count == 0)
            {
                return string.Empty;
            }

            return mSerializerService.Serialize(durableMemory);
        }

        /// <inheritdoc/>
        public void HarvestWrites(IList<DurableMemoryWrite> sessionDurableMemory, IList<DurableMemoryWrite> writes)
        {
            if (sessionDurableMemory == null || writes == null || writes.Count <= 0)
            {
                return;
            }

            // Writes are appended in their given order, with no deduplication or merging by key.
            foreach (var durableMemoryWrite in writes)
            {
                sessionDurableMemory.Add(durableMemoryWrite);
            }
        }

        /// <inheritdoc/>
        public void SynthesizeAutomationSignature(IList<DurableMemoryWrite> sessionDurableMemory, IAutomator automator, string automationName)
        {
            if (sessionDurableMemory == null || automator == null)
            {
                return;
            }

            // An entry point of any other MethodInfo kind, or a null one, adds nothing.
            if (automator.GetEntryPointMethodInfo() is not DynamicMethodInfo entryPoint)
            {
                return;
            }

            var inputParameters = new List<object>();
            var outputParameters = new List<object>();

            // OfType skips parameters that are not DynamicParameterInfo, so those appear in
            // neither list.
            foreach (var dynamicParameterInfo in entryPoint.GetParameters().OfType<DynamicParameterInfo>())
            {
                var name = dynamicParameterInfo.AliasName ?? dynamicParameterInfo.Name;
                // A parameter without a type is reported as System.Object, and an alias name takes
                // precedence over the declared name.
                var type = dynamicParameterInfo.ParameterType?.FullName ?? typeof(object).FullName;
                if (dynamicParameterInfo.IsOut)
                {
                    outputParameters.Add(new { name, type });
                }
                else
                {
                    inputParameters.Add(new { name, type });
                }
            }

            // A bool return is named with the short "Boolean". Other return types use FullName,
            // and a missing return type becomes "Void". Example: a bool entry point with one
            // input, "path", of type string gives inputParameters [{ name = path, type =
            // System.String }], empty outputParameters, and returnValue Boolean.
            var automationSignature = new
            {
                name = automationName,
                inputParameters,
                outputParameters,
                returnValue = entryPoint.ReturnType == typeof(bool) ? typeof(bool).Name : entryPoint.ReturnType?.FullName ?? typeof(void).Name
            };

            sessionDurableMemory.Add(new DurableMemoryWrite
            {
                Key = AUTOMATION_SIGNATURES_KEY,
                Value = new List<object> { automationSignature }
            });
        }
    }
}
