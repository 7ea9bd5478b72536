using System.Runtime.CompilerServices;

// The studio's App (programs/Studio, Torrovio.RobotStudio.exe) builds the studio container through
// StudioRegistrationService, an internal class of this part, which stood in the studio's own assembly before.
[assembly: InternalsVisibleTo("Torrovio.RobotStudio")]
