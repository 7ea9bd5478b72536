/*
 * Read-only record of one stored translator: its identity, author, file location, the native type
 * and target type it binds, and the minimum and maximum native versions it covers. SignatureStatus
 * is the only settable member, so a signature outcome can be recorded on an existing entry.
 */
using System;

namespace RaltaRix.Adapters.ExpressTranslators
{
    public interface IExpressTranslatorEntry
    {
        string Name { get; }
        string NativeTypeName { get; }
        string TargetType { get; }
        Version MinimumNativeVersion { get; }
        Version MaximumNativeVersion { get; }
        string Id { get; }
        Version Version { get; }
        string Author { get; }
        string FileLocation { get; }
        bool IsExtension { get; }
        SignatureStatus SignatureStatus { get; set; }
    }
}
