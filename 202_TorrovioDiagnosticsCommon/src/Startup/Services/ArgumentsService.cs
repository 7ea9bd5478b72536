/*
 * Holds the start-up arguments as a mutable list copied from the given array. A null array gives
 * an empty list rather than null.
 */
namespace Torrovio.Diagnostics.Common.Startup.Services;

public class ArgumentsService : IArgumentsService
{
    public ICollection<string> Arguments { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="ArgumentsService" /> class.
    /// </summary>
    /// <param name="arguments">The arguments.</param>
    public ArgumentsService(string[] arguments)
    {
        Arguments = arguments == null ? new List<string>() : new List<string>(arguments);
    }
}
