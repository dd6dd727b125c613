/*
 * Reads and writes INI values through the kernel32 profile-string functions. Writes go straight to
 * the path held in modelName. Reads treat modelName as a folder segment instead: EnumerateFiles
 * uses FindFirstFile to locate an .ini file under that model's NetworkDevices folder, and
 * IniReadValue then reads the key from that file. The two operations can therefore target
 * different files for the same modelName.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Ini
{
    public class IniFile
    {
        public string modelName;
        private static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);

        // structure retrieving the found file
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct WIN32_FIND_DATA
        {
            public uint dwFileAttributes;
            public System.Runtime.InteropServices.ComTypes.FILETIME ftCreationTime;
            public System.Runtime.InteropServices.ComTypes.FILETIME ftLastAccessTime;
            public System.Runtime.InteropServices.ComTypes.FILETIME ftLastWriteTime;
            public uint nFileSizeHigh;
            public uint nFileSizeLow;
            public uint dwReserved0;
            public uint dwReserved1;
            /// <summary>
            /// The 260-character fixed buffer matches the layout FindFirstFile fills in. cFileName
            /// receives only the bare file name, which is why EnumerateFiles puts the folder back
            /// in front of it.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string cFileName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 14)]
            public string cAlternateFileName;
        }

        // load Windows API functions to read/write in INI files.
        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);

        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        // load Windows API function to search a file within a folder
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern IntPtr FindFirstFile(string pFileName, ref WIN32_FIND_DATA pFindFileData);

        private IntPtr intSearchHandler = INVALID_HANDLE_VALUE;

        /// <summary>
        /// The stored modelName is used two ways: as a full file path for writes and as a folder
        /// name for reads.
        /// </summary>
        public IniFile(string ModelName)
        {
            modelName = ModelName;
        }

        public void IniWriteValue(string Section, string Key, string Value)
        {
            // modelName is passed here as the file path itself, with no folder search.
            WritePrivateProfileString(Section, Key, Value, this.modelName);
        }

        public string IniReadValue(string Section, string Key)
        {
            // A capacity of 255 matches the size argument below, so the API cuts off longer values
            // at that buffer size.
            StringBuilder RetVal = new StringBuilder(255);
            string filePath = string.Empty;

            // When no .ini file is found, no read happens and the empty builder yields an empty
            // string. A missing key also gives an empty string, through the "" default.
            if (EnumerateFiles(modelName, ref filePath))
            {
                GetPrivateProfileString(Section, Key, "", RetVal, 255, filePath);
            }

            return RetVal.ToString();
        }

        private bool EnumerateFiles(string modelName, ref string filePath)
        {
            WIN32_FIND_DATA FindFileData = new WIN32_FIND_DATA();

            // The wildcard matches any .ini file in the model's NetworkDevices folder.
            string folderToMatch = string.Format("C:\\ProgramData\\HP\\{0}\\NetworkDevices\\*.ini", modelName);

            IntPtr searchHandle = FindFirstFile(folderToMatch, ref FindFileData);

            if (searchHandle == INVALID_HANDLE_VALUE) // no files found
                return false;

            // If several .ini files exist, only the one FindFirstFile reports first is used.
            filePath = string.Format("C:\\ProgramData\\HP\\{0}\\NetworkDevices\\{1}", modelName, FindFileData.cFileName);

            return true;
        }
    }
}
