/*
 * An assembly-level attribute, allowed only once, that carries a logger's default settings.
 * FileLoggerFactory reads ConfigFileName, AppData and ProductName from it. ProductName and
 * FileName stay null unless they are set, while the other properties have the defaults shown.
 */
using System;
using System.Diagnostics;

namespace Torrovio.Shared.Logger
{
    [DebuggerDisplay("{FileName,nq}, {ConfigFileName,nq}")]
    [DebuggerStepThrough]
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false, Inherited = false)]
    public class LoggerConfigAttribute : Attribute
    {
        public string LoggerName { get; set; } = "Log";
        public string ConfigFileName { get; set; } = "TorrovioStudioConfig.json";
        public bool ConfigBaseUserPath { get; set; } = false;
        public string FileName { get; set; } = null;
        public bool AppData { get; set; } = true;
        public string ProductName { get; set; }
        public LoggerHeaderOptions HeaderOptions { get; set; } = LoggerHeaderOptions.Full;
    }
}
