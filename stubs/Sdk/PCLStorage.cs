// Stand-in for PCLStorage: src only imports the namespace; LocalStorage is the app data folder the other stand-ins keep their files in.
using System;
using System.IO;

namespace PCLStorage
{
    internal static class FileSystem
    {
        internal static string LocalStorage
        {
            get
            {
                var path = Environment.GetEnvironmentVariable("FREETHEFRUIT_DATA");
                if (string.IsNullOrEmpty(path))
                {
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "FreeTheFruit");
                }
                Directory.CreateDirectory(path);
                return path;
            }
        }
    }
}
