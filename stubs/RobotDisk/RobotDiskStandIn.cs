// Stand-in for the robot disk library (COM class 2A2A642B-BA82-4E32-B978-47264861E623), which writes a
// controller's content to a robot disk. The disk is a folder on this machine named by the environment
// variable RIM_STANDIN_DISK_DIR; a disk is present when that folder exists. DiskFromBackup uses this
// class where the COM class cannot be had.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DRAVEVIO.Robotics.RobInstallManager.Interop.RobotDiskLib
{
    /// <summary>
    /// Collects files for the disk and copies them into the disk folder when the disk is written. Disk
    /// paths use backslashes; packages go to &lt;system&gt;/PRODUCTS/&lt;product&gt;/ on the disk.
    /// </summary>
    public class RobotDiskStandIn : RobotDisk
    {
        /// <summary>
        /// One file for the disk: a source file or a text, its disk path, and whether it stays read-only.
        /// </summary>
        private class Entry
        {
            public string Source, Text, DiskPath, Product;
            public bool ReadOnly;
        }

        private readonly List<Entry> _content = new List<Entry>();
        private string _disk = Environment.GetEnvironmentVariable("RIM_STANDIN_DISK_DIR");
        private volatile bool _killed;
        private volatile int _percentage;

        public bool DiskPresent()
        {
            return !string.IsNullOrEmpty(_disk) && Directory.Exists(_disk);
        }

        public bool DiskIsRO()
        {
            return DiskPresent() && (new DirectoryInfo(_disk).Attributes & FileAttributes.ReadOnly) != 0;
        }

        public void ResetContent()
        {
            _content.Clear();
            _percentage = 0;
        }

        public bool AddRpk(string rpkSrcPath, string product)
        {
            _content.Add(new Entry { Source = rpkSrcPath, Product = product });
            return File.Exists(rpkSrcPath);
        }

        public void AddSingleFile(string srcPath, string diskPath)
        {
            _content.Add(new Entry { Source = srcPath, DiskPath = diskPath });
        }

        public void AddSingleStringFile(string diskPath, string content)
        {
            _content.Add(new Entry { Text = content, DiskPath = diskPath });
        }

        public bool AddROFile(string srcPath, string diskPath)
        {
            _content.Add(new Entry { Source = srcPath, DiskPath = diskPath, ReadOnly = true });
            return File.Exists(srcPath);
        }

        public RetVal WriteDisk(string platform, string systemName)
        {
            return DiskPresent() ? Write(_disk, systemName) : RetVal.GENERAL_ERROR;
        }

        public void Kill()
        {
            _killed = true;
        }

        public int GetPercentage()
        {
            return _percentage;
        }

        public void SetRemoteDisk(string remoteDisk)
        {
            _disk = remoteDisk;
        }

        public bool Backup(string imageName)
        {
            return Write(imageName, null) == RetVal.ISOK;
        }

        /// <summary>
        /// Joins the disk path's parts under root, taking an existing entry whose name differs only in
        /// case, as the disk's file system does not tell case apart.
        /// </summary>
        private static string Resolve(string root, string diskPath)
        {
            string path = root;
            foreach (string part in diskPath.Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string existing = Directory.Exists(path) ? Directory.EnumerateFileSystemEntries(path)
                    .FirstOrDefault(e => string.Equals(Path.GetFileName(e), part, StringComparison.OrdinalIgnoreCase)) : null;
                path = existing ?? Path.Combine(path, part);
            }
            return path;
        }

        /// <summary>
        /// Copies the content under root. A source that cannot be read gives READ_ERROR, a file that
        /// cannot be written WRITE_ERROR, a kill GENERAL_ERROR.
        /// </summary>
        private RetVal Write(string root, string systemName)
        {
            for (int i = 0; i < _content.Count; i++)
            {
                if (_killed)
                {
                    return RetVal.GENERAL_ERROR;
                }
                Entry entry = _content[i];
                string diskPath = entry.DiskPath ??
                    Path.Combine(systemName ?? "", "PRODUCTS", entry.Product, Path.GetFileName(entry.Source));
                string target = Resolve(root, diskPath);
                if (entry.Source != null && !File.Exists(entry.Source))
                {
                    return RetVal.READ_ERROR;
                }
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    if (File.Exists(target))
                    {
                        File.SetAttributes(target, FileAttributes.Normal);
                    }
                    if (entry.Source != null)
                    {
                        File.Copy(entry.Source, target, true);
                    }
                    else
                    {
                        File.WriteAllText(target, entry.Text);
                    }
                    if (entry.ReadOnly)
                    {
                        File.SetAttributes(target, FileAttributes.ReadOnly);
                    }
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                {
                    return RetVal.WRITE_ERROR;
                }
                _percentage = (i + 1) * 100 / _content.Count;
            }
            _percentage = 100;
            return RetVal.ISOK;
        }
    }
}
