/*
 * Enumerates the two process-exclusion modes: Name and CommandLine.
 */
namespace Torrovio.Applications.Design.Models;

public enum ExcludeProcessMode
{
    Name,
    CommandLine
}
