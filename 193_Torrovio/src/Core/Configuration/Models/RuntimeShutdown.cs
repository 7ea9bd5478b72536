/*
 * Holds the shutdown behavior setting as an unparsed string.
 */
namespace Torrovio.Core.Configuration.Models
{
    public class RuntimeShutdown
    {
        public string Behavior { get; set; }
    }
}
