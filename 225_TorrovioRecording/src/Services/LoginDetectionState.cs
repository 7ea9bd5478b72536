/*
 * Three-state marker for login detection: none, removed or detected.
 */
namespace Torrovio.Recording.Services
{
    public enum LoginDetectionState 
    {
        None,

        Removed,

        Detected,
    }
}
