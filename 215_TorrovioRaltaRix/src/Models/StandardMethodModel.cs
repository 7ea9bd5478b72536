/*
 * Describes a method by name, with its parameters and return as plain strings.
 */
namespace Torrovio.RaltaRix.Models;

public class StandardMethodModel
{
    public string Name { get; set; }

    public string Parameters { get; set; }

    public string Return { get; set; }
}
