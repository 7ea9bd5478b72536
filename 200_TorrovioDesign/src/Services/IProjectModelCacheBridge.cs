/*
 * Declares paired calls that lock and unlock the cache.
 */
namespace Torrovio.Design.Services;

public interface IProjectModelCacheBridge
{
    void LockCache();
    void UnlockCache();
}
