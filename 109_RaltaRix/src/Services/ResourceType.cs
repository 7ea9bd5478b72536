/*
 * Kinds of project resource a resource manager can be requested for.
 */
namespace RaltaRix.Services
{
    public enum ResourceType
    {
        ImportTypeMap,
        Events,
        MessageManifest
    }
}
