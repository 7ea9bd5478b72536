namespace Torrovio.Recording.Services
{
    public enum LoginDetectionState 
    {
        Removed,

        Detected,
    }
}
