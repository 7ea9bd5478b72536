/*
 * Describes the positional command-line arguments, which are parsed with the CommandLine library.
 * They are a launch mode, a service name and any further tokens, which are kept as
 * service-specific options. The mode and name tokens are matched by name against the two enums
 * below.
 */
namespace Torrovio.Robot.Diagnostics
{
   using System.Collections.Generic;
   using CommandLine;
   using CommandLine.Text;

   public sealed class ServiceOptions
    {
        public enum LaunchMode
        {
            Tool,
            Utility,
            Headless
        }

        public enum ServiceName
        {
            EnvironmentService,
            IntegrationService,
            ProcessService
        }

        /// <summary>
        /// Positions 0 and 1 are both required. Parsing fails unless the first two tokens name a
        /// LaunchMode and then a ServiceName, in that order.
        /// </summary>
        [Value(0, Required = true, HelpText = "Launch mode of the service. Supported Mode: Tool, Utility and Headless.", MetaName = "launchMode")]
        public LaunchMode Mode
        {
            get;
            set;
        }

        [Value(1, Required = true, HelpText = "Name of the service. Services supported EnvironmentService, IntegrationService and ProcessService.", MetaName = "serviceName")]
        public ServiceName Name
        {
            get;
            set;
        }

        /// <summary>
        /// Because this value at the last position is a sequence, it can take several tokens after
        /// the service name as a list.
        /// </summary>
        [Value(2, HelpText = "List of command options for the service." +
                             "To get a complete list of supported option for a service run serviceName launchMode --help." +
                             " Example Headless ProcessService --help")]
        public IEnumerable<string> Options
        {
            get;
            set;
        }

        [Usage]
        public static IEnumerable<Example> Examples
        {
            get
            {
                // The [Usage] property feeds the generated help screen. This single example pairs
                // Headless mode with ProcessService and four option tokens.
                yield return new Example("Example on how to use options", new ServiceOptions { Mode = LaunchMode.Headless, Name = ServiceName.ProcessService, Options = new [] {"--option1", "value1", "--option2", "value2"} });
            }
        }
    }
}
