/*
 * Maps the adapter's own interop error numbers, which start at 1000, to message format strings;
 * the FUNCTION_NOT_FOUND text reads placeholder {1}, so formatting it needs at least two
 * arguments.
 */
using System.Collections.Generic;

namespace RaltaRix.Adapters.Text.Host.WinHllapi.Constants
{
    public class Errors
    {
        public const int NOT_INITIALIZED = 1000;
        public const int DLL_NOT_FOUND = 1001;
        public const int FUNCTION_NOT_FOUND = 1002;

        public static Dictionary<int, string> HllapiInteropErrors = new(3)
        {
            { NOT_INITIALIZED, "The WinHLLLAPI proxy dll has not been inititalized." },
            { DLL_NOT_FOUND, "The specified WinHLLLAPI dll ({0}) could not be found." },
            { FUNCTION_NOT_FOUND, "The specified WinHLLLAPI function ({1}) could not be found in the WinHLLAPI dll." }
        };
    }
}
