using System;

namespace Torrovio.Container.Design.Services
{
    /// <summary>
    /// Marks a control method that recording may use to set a value, whatever its parameters.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class AllowRecordingMethodAttribute : Attribute
    {
    }
}
