/*
 * Describes one parameter by its name and type, and flags sensitive values.
 */
namespace Torrovio.RASL.Design.Recording.Models
{
    public class ParameterDefinition
    {
        public string ParameterName { get; set; }

        public string ParameterType { get; set; }

        public bool IsSensitive { get; set; }
    }
}
