/*
 * An immutable holder for a mutex name, set once through the constructor.
 */
namespace Torrovio.Shared.System.Services
{
    public class MutexInformation : IMutexInformation
    {
        public MutexInformation(string name)
        {
            MutexName = name;
        }

        public string MutexName { get; }
    }
}
