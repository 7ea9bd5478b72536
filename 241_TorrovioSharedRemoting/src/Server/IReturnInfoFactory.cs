/*
 * Builds call results from a value and its type, optionally forced to complex, or as a plain
 * success, an error message or an exception.
 */
using System;

namespace Torrovio.Shared.Remoting.Server
{
    public interface IReturnInfoFactory
    {
        ReturnInfo CreateReturnInfo(object returnValue, Type returnType, bool forceComplex = false);
        ReturnInfo CreateSuccessReturnInfo();
        ReturnInfo CreateErrorReturnInfo(string errorMessage);
        ReturnInfo CreateExceptionReturnInfo(Exception exception);
    }
}
