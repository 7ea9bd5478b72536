// Stands in for ShellLink.dll: reads a Windows shortcut (.lnk, the Shell Link Binary File Format) far enough to
// give its target path, relative path and command-line arguments.
using System;
using System.IO;
using System.Text;
using ShellLink.Structures;

namespace ShellLink
{
    public class Shortcut
    {
        private const uint HasLinkTargetIDList = 0x1, HasLinkInfo = 0x2, HasName = 0x4, HasRelativePath = 0x8,
            HasWorkingDir = 0x10, HasArguments = 0x20, HasIconLocation = 0x40, IsUnicode = 0x80;

        public LinkTargetIDList LinkTargetIDList { get; private set; }
        public StringData StringData { get; private set; }

        public static Shortcut ReadFromFile(string path) => FromByteArray(File.ReadAllBytes(path));

        public static Shortcut FromByteArray(byte[] data)
        {
            using (var reader = new BinaryReader(new MemoryStream(data)))
            {
                if (reader.ReadUInt32() != 0x4C)
                {
                    throw new ArgumentException("The data is not a shell link: its header size is not 0x4C.");
                }
                reader.BaseStream.Position = 0x14;
                uint flags = reader.ReadUInt32();
                reader.BaseStream.Position = 0x4C;
                var shortcut = new Shortcut();
                string localPath = null;
                if ((flags & HasLinkTargetIDList) != 0)
                {
                    ushort idListSize = reader.ReadUInt16();
                    reader.BaseStream.Position += idListSize;
                }
                if ((flags & HasLinkInfo) != 0)
                {
                    long start = reader.BaseStream.Position;
                    uint size = reader.ReadUInt32();
                    reader.ReadUInt32(); // header size
                    uint infoFlags = reader.ReadUInt32();
                    reader.ReadUInt32(); // volume id offset
                    uint localBasePathOffset = reader.ReadUInt32();
                    reader.ReadUInt32(); // common network relative link offset
                    uint commonPathSuffixOffset = reader.ReadUInt32();
                    if ((infoFlags & 0x1) != 0)
                    {
                        localPath = ReadAnsi(data, start + localBasePathOffset) + ReadAnsi(data, start + commonPathSuffixOffset);
                    }
                    reader.BaseStream.Position = start + size;
                }
                if ((flags & HasLinkTargetIDList) != 0)
                {
                    shortcut.LinkTargetIDList = new LinkTargetIDList(localPath);
                }
                bool unicode = (flags & IsUnicode) != 0;
                var strings = new StringData();
                if ((flags & HasName) != 0) strings.NameString = ReadCounted(reader, unicode);
                if ((flags & HasRelativePath) != 0) strings.RelativePath = ReadCounted(reader, unicode);
                if ((flags & HasWorkingDir) != 0) strings.WorkingDir = ReadCounted(reader, unicode);
                if ((flags & HasArguments) != 0) strings.CommandLineArguments = ReadCounted(reader, unicode);
                if ((flags & HasIconLocation) != 0) strings.IconLocation = ReadCounted(reader, unicode);
                shortcut.StringData = strings;
                return shortcut;
            }
        }

        private static string ReadCounted(BinaryReader reader, bool unicode)
        {
            int count = reader.ReadUInt16();
            var bytes = reader.ReadBytes(unicode ? count * 2 : count);
            return unicode ? Encoding.Unicode.GetString(bytes) : Encoding.Default.GetString(bytes);
        }

        private static string ReadAnsi(byte[] data, long offset)
        {
            int end = (int)offset;
            while (end < data.Length && data[end] != 0) end++;
            return Encoding.Default.GetString(data, (int)offset, end - (int)offset);
        }
    }
}

namespace ShellLink.Structures
{
    /// <summary>The link target. Its path is the local path the link's LinkInfo names.</summary>
    public class LinkTargetIDList
    {
        internal LinkTargetIDList(string path)
        {
            Path = path;
        }

        public string Path { get; }
    }

    public class StringData
    {
        public string NameString { get; set; }
        public string RelativePath { get; set; }
        public string WorkingDir { get; set; }
        public string CommandLineArguments { get; set; }
        public string IconLocation { get; set; }
    }
}
