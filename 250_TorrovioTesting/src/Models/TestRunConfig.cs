/*
 * Settings for a test run built around a required runtime; the debugger flag is fixed at
 * construction, while batch mode, stopped state and active environment can change afterwards.
 */
using RaltaRix.Design;
using Torrovio.Runtime.Core.Services;
using System;

namespace Torrovio.Testing.Models
{
    public class TestRunConfig
    {
        public IRuntime Runtime { get; }
        public bool DebuggerAttached { get; }
        public bool BatchRun { get; set; } = true;
        public bool IsRuntimeStopped { get; set; }
        /// <summary>
        /// Stays as the empty identity until an environment is chosen.
        /// </summary>
        public ComponentIdentity ActiveEnvironment { get; set; } = ComponentIdentity.Empty;

        public TestRunConfig(IRuntime runtime)
        {
            // A null runtime throws at once, so Runtime is never null.
            Runtime = runtime ?? throw new ArgumentNullException(nameof(runtime));
        }

        public TestRunConfig(IRuntime runtime, bool debuggerAttached) : this(runtime)
        {
            DebuggerAttached = debuggerAttached;
        }
    }
}
