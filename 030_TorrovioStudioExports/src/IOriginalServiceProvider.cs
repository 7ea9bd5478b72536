using System;

namespace Torrovio.Studio.Exports
{
    /// <summary>
    /// Hands out the original implementations of services that a program has replaced in its main container.
    /// </summary>
    public interface IOriginalServiceProvider
    {
        /// <summary>
        /// Names the replaced types; only these can be asked for.
        /// </summary>
        void Initialize(params Type[] replacedTypes);

        T GetInstance<T>();
    }
}
