using System;

namespace Torrovio.Core.Shared
{
    /// <summary>
    /// A <see cref="ICloneable"/> whose copy comes back typed.
    /// </summary>
    /// <typeparam name="T">The type of the copy.</typeparam>
    public interface ICloneable<out T> : ICloneable
    {
        new T Clone();
    }
}
