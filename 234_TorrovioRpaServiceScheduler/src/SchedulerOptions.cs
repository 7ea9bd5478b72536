using CommandLine;

namespace Torrovio.RpaService.Scheduler
{
    /// <summary>
    /// Command line options of the RPA Service Scheduler: start or terminate Runtime for an operator.
    /// Exactly one of start/terminate is expected; the scheduler checks this itself.
    /// </summary>
    public class SchedulerOptions
    {
        [Option('r', "startRuntime", Required = false, HelpText = "Start Runtime.")]
        public bool StartRuntime { get; set; }

        [Option('t', "terminateRuntime", Required = false, HelpText = "Terminate Runtime and log off.")]
        public bool TerminateRuntime { get; set; }

        /// <summary>
        /// The session screen is locked: the scheduler unlocks it (signs in) before scheduling.
        /// </summary>
        [Option('l', "locked", Required = false, HelpText = "The session screen is locked.")]
        public bool Locked { get; set; }

        [Option('w', "workgroup", Required = false, HelpText = "Workgroup of the robot credentials.")]
        public string Workgroup { get; set; }

        [Option('o', "operatorId", Required = false, HelpText = "Operator ID.")]
        public string OperatorId { get; set; }

        [Option("sessionId", Required = false, HelpText = "Windows session ID.")]
        public int? SessionId { get; set; }

        [Option("robotIndex", Required = false, HelpText = "Robot index of the robot credentials.")]
        public int? RobotIndex { get; set; }

        /// <summary>
        /// When empty, the Windows user credentials are read from the credential store.
        /// </summary>
        [Option('e', "encryptedInfo", Required = false, HelpText = "Encrypted Windows user credentials.")]
        public string EncryptedInfo { get; set; }

        [Option("shutdownTimeout", Required = false, HelpText = "Runtime shutdown timeout in seconds (terminate only).")]
        public int? ShutdownTimeout { get; set; }
    }
}
