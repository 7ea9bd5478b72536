/*
 * Describes a broker target by its type string, version, target factory and translator data.
 */
using System;

namespace RaltaRix.Adapters
{
    public interface IBrokerTarget
    {
        String TypeString { get; }
        System.Version Version { get; set; }
        ITargetFactory Factory { get; set; }
        ITranslatorData TranslatorData { get; set; }
    }
}
