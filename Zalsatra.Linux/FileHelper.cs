/*
 * Where the app keeps a file on the stand-in phone: its local data folder.
 */
using System;
using System.IO;
using Zalsatra.Services;

namespace Zalsatra.Linux
{
    public class FileHelper : IFileHelper
    {
        public string GetLocalFilePath(string filename) =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), filename);
    }
}
