/*
 * A match control that creates targets from a Type, falling back on a default target. It exposes
 * its enabled and ordering flags, the files it injects and its translators, and it can clear its
 * files-to-inject cache.
 */
namespace RaltaRix.Adapters
{
    public interface ITargetFactory : IMatchControl
    {
        bool Enabled { get; set; }
        bool InvokeAfterAll { get; set; }
        bool XrayEnabledDependent { get; }
        bool IsPriorityFactory { get; }
        FileToInject[] FilesToInject { get; }
        TranslatorDataList Translators{ get; }
        ITarget CreateTarget (System.Type targetType, ITarget defaultTarget);
        void ClearFilesToInjectCache();
    }
}
