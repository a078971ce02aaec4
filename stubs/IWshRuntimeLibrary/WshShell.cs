// Stand-in for the Windows Script Host COM library (IWshRuntimeLibrary, wshom.ocx), which has no package.
// Only what the CMS setup page calls: WshShell.CreateShortcut and IWshShortcut's TargetPath, Arguments,
// WorkingDirectory and Save. Save writes a Windows shell link (.lnk) file at the path given to CreateShortcut:
// the target as a local path, then the working directory and the arguments.
using System;
using System.IO;
using System.Text;

namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string TargetPath { get; set; }
        string Arguments { get; set; }
        string WorkingDirectory { get; set; }
        void Save();
    }

    public class WshShell
    {
        public object CreateShortcut(string PathLink)
        {
            return new WshShortcut(PathLink);
        }
    }

    class WshShortcut : IWshShortcut
    {
        private string path_link;

        public string TargetPath { get; set; }
        public string Arguments { get; set; }
        public string WorkingDirectory { get; set; }

        public WshShortcut(string path)
        {
            path_link = path;
            TargetPath = "";
            Arguments = "";
            WorkingDirectory = "";
        }

        public void Save()
        {
            const uint HAS_LINK_INFO = 0x02, HAS_WORKING_DIR = 0x10, HAS_ARGUMENTS = 0x20, IS_UNICODE = 0x80;
            uint flags = HAS_LINK_INFO | IS_UNICODE;
            if (WorkingDirectory != "") flags |= HAS_WORKING_DIR;
            if (Arguments != "") flags |= HAS_ARGUMENTS;

            using (BinaryWriter bw = new BinaryWriter(File.Create(path_link)))
            {
                // header: size, CLSID of the shell link, flags, attributes, 3 file times, size, icon, show, hotkey, reserved
                bw.Write((uint)0x4C);
                bw.Write(new Guid("00021401-0000-0000-C000-000000000046").ToByteArray());
                bw.Write(flags);
                bw.Write((uint)0);
                bw.Write(new byte[24]);
                bw.Write((uint)0);
                bw.Write((int)0);
                bw.Write((uint)1);          // SW_SHOWNORMAL
                bw.Write((ushort)0);
                bw.Write(new byte[10]);

                // link info: a volume id (fixed drive, no label) and the target as local base path
                byte[] base_path = Encoding.Default.GetBytes(TargetPath + "\0");
                const uint HEADER_SIZE = 0x1C, VOLUME_ID_SIZE = 0x11;
                uint base_path_offset = HEADER_SIZE + VOLUME_ID_SIZE;
                uint suffix_offset = base_path_offset + (uint)base_path.Length;
                bw.Write(suffix_offset + 1);
                bw.Write(HEADER_SIZE);
                bw.Write((uint)1);          // VolumeIDAndLocalBasePath
                bw.Write(HEADER_SIZE);
                bw.Write(base_path_offset);
                bw.Write((uint)0);
                bw.Write(suffix_offset);
                bw.Write(VOLUME_ID_SIZE);
                bw.Write((uint)3);          // DRIVE_FIXED
                bw.Write((uint)0);
                bw.Write((uint)0x10);
                bw.Write((byte)0);
                bw.Write(base_path);
                bw.Write((byte)0);          // empty common path suffix

                if ((flags & HAS_WORKING_DIR) != 0) write_string(bw, WorkingDirectory);
                if ((flags & HAS_ARGUMENTS) != 0) write_string(bw, Arguments);
                bw.Write((uint)0);          // no extra data
            }
        }

        private static void write_string(BinaryWriter bw, string s)
        {
            bw.Write((ushort)s.Length);
            bw.Write(Encoding.Unicode.GetBytes(s));
        }
    }
}
