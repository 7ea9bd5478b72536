namespace Torrovio.Remoting.ExpressTranslators
{
    /// <summary>
    /// Values a broker and an express container agree on: asked for the ancestor type names of no type, a
    /// broker that resolves types by reflection answers REFLECTION_SUPPORTED.
    /// </summary>
    public static class ExpressContainerConsts
    {
        public const string REFLECTION_SUPPORTED = "ReflectionSupported";
    }
}
