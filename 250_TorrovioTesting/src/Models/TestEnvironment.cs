/*
 * Describes the machine a test run used: Windows version and bitness, plus the Java, IE, Edge and
 * Chrome versions held as plain strings.
 */
namespace Torrovio.Testing.Models
{
    public class TestEnvironment
    {
        public string WindowsVersion { get; set; }
        public bool Is64Bit { get; set; }
        public string JavaVersion { get; set; }
        public string IEVersion { get; set; }
        public string EdgeVersion { get; set; }
        public string ChromeVersion { get; set; }
    }
}
