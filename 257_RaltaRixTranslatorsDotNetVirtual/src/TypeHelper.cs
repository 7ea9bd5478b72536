using System;
using RaltaRix.Utils.Extensions;

namespace RaltaRix.Translators.DotNet.Virtual
{
    /// <summary>
    /// The native type name and version of a .NET object, as a translator reports them for a control it creates
    /// (CVirtualBroker.SendControlCreatedNotification) and as BaseDotNetTranslator.GetNativeType/GetNativeVersion answer.
    /// </summary>
    public static class TypeHelper
    {
        /// <summary>The type of the object, resolvable by name (its full name, and its assembly unless a core one).</summary>
        public static string GetTypeName(object o)
        {
            if (o == null)
                throw new ArgumentNullException(nameof(o));

            return o.GetType().GetTypeResolutionFriendlyName();
        }

        /// <summary>The version of the assembly that defines the object's type.</summary>
        public static string GetVersion(object o)
        {
            if (o == null)
                throw new ArgumentNullException(nameof(o));

            return o.GetType().Assembly.GetName().Version.ToString();
        }
    }
}
