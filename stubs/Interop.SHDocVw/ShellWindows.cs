// Stands in for SHDocVw.ShellWindowsClass of Interop.SHDocVw.dll: the list of the shell's open Internet Explorer
// and Explorer windows. This machine runs no Windows shell, so the list it gives is empty.
using System.Collections;

namespace SHDocVw
{
    public class ShellWindowsClass : IEnumerable
    {
        public int Count => 0;

        public object Item(object index) => null;

        public IEnumerator GetEnumerator()
        {
            yield break;
        }
    }
}
