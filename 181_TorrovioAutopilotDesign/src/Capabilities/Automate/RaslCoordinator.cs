/*
 * Forwards automation steps to the injected IRaslGenerator to produce a ComputerUseResponse. It
 * logs before the call, and if the generator throws, it logs the exception and rethrows it. The
 * shorter overload passes an empty durable memory and leaves includes and componentTask at null.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using RaltaRix;
using RaltaRix.Design;
using Torrovio.Autopilot.Design.ResponseModels;
using Torrovio.Autopilot.Design.Services;
using Torrovio.Design;
using Torrovio.Design.Models;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using ComponentTask = Torrovio.Autopilot.Design.ResponseModels.ComponentTask;

namespace Torrovio.Autopilot.Design.Capabilities.Automate
{
    [Service(typeof(IRaslCoordinator), ServiceType.Instance, SupportedContainers.VisualStudio | SupportedContainers.RaltaRixDesigner | SupportedContainers.Studio)]
    public class RaslCoordinator : IRaslCoordinator
    {
        private readonly IRaslGenerator mRaslGenerator;
        private readonly ILogger mLogger;

        public RaslCoordinator(IRaslGenerator raslGenerator, ILogger logger)
        {
            mRaslGenerator = raslGenerator;
            mLogger = logger;
        }

        public ComputerUseResponse GenerateRasl(IEnumerable<BaseAutomationStep> steps, string reasoning, IEnumerable<string> classifierFiles,
            string durableMemory, CancellationToken cancellationToken, IEnumerable<string> includes = null, ComponentTask componentTask = null)
        {
            // Only steps is validated here; the other arguments are passed to the generator
            // unchecked.
            if (steps == null)
            {
                throw new ArgumentNullException(nameof(steps));
            }

            mLogger.LogDebug<RaslCoordinator>(StudioLoggerConsts.AUTOPILOT, "Generating RASL for the generated steps.");

            try
            {
                return mRaslGenerator.GenerateRasl(steps, reasoning, classifierFiles, durableMemory, cancellationToken, includes, componentTask);
            }
            catch (Exception ex)
            {
                mLogger.LogError<RaslCoordinator>(StudioLoggerConsts.AUTOPILOT, ex, "Error generating RASL for steps.");
                // A bare throw keeps the original exception and stack trace, so callers see the
                // generator's failure as if unwrapped.
                throw;
            }
        }

        public ComputerUseResponse GenerateRasl(IEnumerable<BaseAutomationStep> steps, string reasoning, IEnumerable<string> classifierFiles,
            CancellationToken cancellationToken)
        {
            // Empty durable memory rather than null, and default includes and componentTask.
            return GenerateRasl(steps, reasoning, classifierFiles, string.Empty, cancellationToken);
        }
    }
}
