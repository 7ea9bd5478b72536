/*
 * Target platform choice: Default (0), x32 or x64.
 */
namespace RaltaRix;

public enum RuntimePlatform
{
    Default = 0,
    x32 = 1,
    x64 = 2,
}
