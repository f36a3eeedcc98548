// Stand-in for the Windows Script Host COM library (IWshRuntimeLibrary), which has no package:
// WshShell.CreateShortcut gives a shortcut that Save() writes as a Windows shell link (.lnk,
// MS-SHLLINK): the header, a LinkInfo with the local target path, then the description and the
// working-directory strings.
using System.Text;

namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string TargetPath { get; set; }
        string WorkingDirectory { get; set; }
        string Description { get; set; }
        void Save();
    }

    public class WshShell
    {
        public object CreateShortcut(string pathLink) => new WshShortcut(pathLink);
    }

    internal class WshShortcut(string fullName) : IWshShortcut
    {
        private const uint HasLinkInfo = 0x02, HasName = 0x04, HasWorkingDir = 0x10, IsUnicode = 0x80;

        public string TargetPath { get; set; } = "";
        public string WorkingDirectory { get; set; } = "";
        public string Description { get; set; } = "";

        public void Save()
        {
            using var writer = new BinaryWriter(File.Create(fullName));
            // ShellLinkHeader: size, the shell link CLSID, flags, attributes, three FILETIMEs,
            // file size, icon index, SW_SHOWNORMAL, no hot key and the reserved fields.
            writer.Write(0x4C);
            writer.Write(new Guid("00021401-0000-0000-C000-000000000046").ToByteArray());
            writer.Write(HasLinkInfo | HasName | HasWorkingDir | IsUnicode);
            writer.Write(0x20u);
            var target = new FileInfo(TargetPath);
            var times = target.Exists ? new[] { target.CreationTimeUtc, target.LastAccessTimeUtc, target.LastWriteTimeUtc } : new DateTime[3];
            foreach (var time in times)
                writer.Write(time == default ? 0L : time.ToFileTimeUtc());
            writer.Write(target.Exists ? (uint)target.Length : 0u);
            writer.Write(0);
            writer.Write(1);
            writer.Write(new byte[12]);
            WriteLinkInfo(writer);
            foreach (var text in new[] { Description, WorkingDirectory })
            {
                writer.Write((ushort)text.Length);
                writer.Write(Encoding.Unicode.GetBytes(text));
            }
            writer.Write(0);
        }

        // LinkInfo with a VolumeID (fixed drive, no label) and the local base path in ANSI and in
        // Unicode, each followed by an empty common path suffix.
        private void WriteLinkInfo(BinaryWriter writer)
        {
            const int headerSize = 0x24, volumeIdSize = 0x11;
            var ansiPath = Encoding.Latin1.GetBytes(TargetPath + "\0");
            var unicodePath = Encoding.Unicode.GetBytes(TargetPath + "\0");
            var ansiPathOffset = headerSize + volumeIdSize;
            var ansiSuffixOffset = ansiPathOffset + ansiPath.Length;
            var unicodePathOffset = ansiSuffixOffset + 1;
            var unicodeSuffixOffset = unicodePathOffset + unicodePath.Length;
            writer.Write(unicodeSuffixOffset + 2);
            writer.Write(headerSize);
            writer.Write(1);
            writer.Write(headerSize);
            writer.Write(ansiPathOffset);
            writer.Write(0);
            writer.Write(ansiSuffixOffset);
            writer.Write(unicodePathOffset);
            writer.Write(unicodeSuffixOffset);
            writer.Write(volumeIdSize);
            writer.Write(3);
            writer.Write(0);
            writer.Write(0x10);
            writer.Write((byte)0);
            writer.Write(ansiPath);
            writer.Write((byte)0);
            writer.Write(unicodePath);
            writer.Write((ushort)0);
        }
    }
}
