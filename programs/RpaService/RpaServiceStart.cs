namespace Torrovio.RpaService.Service
{
    /// <summary>
    /// The start of Torrovio.RpaService.Service.exe. RpaServiceProgram stands in the library, since the
    /// service's own classes read its container (RpaServiceProgram.ServiceContainer); this runs its Main.
    /// </summary>
    internal static class RpaServiceStart
    {
        private static void Main(string[] args)
        {
            RpaServiceProgram.Main(args);
        }
    }
}
