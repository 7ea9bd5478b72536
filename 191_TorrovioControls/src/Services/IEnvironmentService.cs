/*
 * Reads environment variables, special folder paths and the computer name; the lookups return a
 * bool for success and hand the value through an out parameter.
 */
using System;

namespace Torrovio.Controls.Services;

public interface IEnvironmentService
{
    bool GetEnvironmentVariable(string environmentVar, out string value);

    bool GetEnvironmentVariable(string environmentVar, EnvironmentVariableTarget target, out string value);

    bool GetEnvironmentFolder(Environment.SpecialFolder folder, out string path);

    bool GetEnvironmentFolder(Environment.SpecialFolder folder, Environment.SpecialFolderOption option, out string path);

    string GetComputerName();
}
