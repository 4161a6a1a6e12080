using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;

namespace SampleExplorer
{
    partial class SampleLoader
    {
        public partial class AssemblyLocator
        {
            /// <summary>
            /// Each subkey's default value names a folder. With a file filter set, only the folders
            /// that hold a matching file are returned.
            /// </summary>
            private string[] _getKeyDirs(RegistryKey rkey)
            {
                List<string> dirList = new List<string>();
                foreach (string subName in rkey.GetSubKeyNames())
                {
                    using (RegistryKey subKey = rkey.OpenSubKey(subName))
                    {
                        string keyDir = (subKey != null) ? subKey.GetValue("") as string : null;
                        if (keyDir != null && (_fileFilter == null || (Directory.Exists(keyDir) && Directory.GetFiles(keyDir, _fileFilter).Length > 0)))
                        {
                            dirList.Add(keyDir);
                        }
                    }
                }
                return dirList.ToArray();
            }
        }
    }
}
