using System.Runtime.CompilerServices;

// The runtime's App (programs/Runtime, Torrovio.RobotRuntime.exe) uses the runtime's internal classes
// and constants, which stood in its own assembly before.
[assembly: InternalsVisibleTo("Torrovio.RobotRuntime")]
