using System;
using System.Collections.Generic;
using System.IO.MemoryMappedFiles;
using System.Text;

namespace Torrovio.Web.MessagingHost
{
    /// <summary>
    /// Hands a large string answer to the adapter through a named file mapping: the answer itself is only the token
    /// "S|byte length|mapping name" that IPC_VARIANT's large string reader opens ("E|0|error" when it failed).
    /// </summary>
    public static class LargeStringMemoryManager
    {
        private const string ClassName = nameof(LargeStringMemoryManager);
        private static readonly Dictionary<string, MemoryMappedFile> sBuffers = new Dictionary<string, MemoryMappedFile>();

        /// <summary>
        /// Writes the string (Unicode) into a new file mapping named after the message id; the mapping stays open
        /// until the next buffer of the same id replaces it, so that the reader can still open it.
        /// </summary>
        public static bool AllocateBuffer(string value, string id, out string path)
        {
            const string methodName = ClassName + ".AllocateBuffer";
            string name = "TorrovioLargeString_" + id;
            try
            {
                byte[] bytes = Encoding.Unicode.GetBytes(value ?? string.Empty);
                lock (sBuffers)
                {
                    if (sBuffers.TryGetValue(name, out var previous))
                    {
                        previous.Dispose();
                        sBuffers.Remove(name);
                    }

                    var mapping = MemoryMappedFile.CreateNew(name, Math.Max(bytes.Length, 1));
                    using (var view = mapping.CreateViewAccessor())
                    {
                        view.WriteArray(0, bytes, 0, bytes.Length);
                    }
                    sBuffers.Add(name, mapping);
                }

                path = $"S|{bytes.Length}|{name}";
                return true;
            }
            catch (Exception exc)
            {
                Tracing.TraceError(methodName, "{0} while allocating {1}: {2}", exc.GetType().Name, name, exc.Message);
                path = $"E|0|{exc.Message}";
                return false;
            }
        }
    }
}
