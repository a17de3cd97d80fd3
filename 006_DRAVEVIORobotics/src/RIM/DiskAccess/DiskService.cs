/*
 * Declares managed entry points into the native RobotDisk.dll plus the result codes WriteDisk
 * returns; the class holds no state, so each call goes straight to native code, and a missing
 * library surfaces as DllNotFoundException on the first call.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.AccessControl;

namespace DRAVEVIO.Robotics.RIM.DiskAccess
{
    class DiskService
    {

        #region dll imports
        /// <summary>
        /// SetLastError is false, so Marshal.GetLastWin32Error reports nothing for these calls;
        /// success comes only from the bool result, marshaled from a 4-byte native BOOL.
        /// </summary>
        [DllImport("RobotDisk.dll", SetLastError = false, CharSet = CharSet.Ansi)]
        public static extern bool DiskPresent();

        [DllImport("RobotDisk.dll", SetLastError = false, CharSet = CharSet.Ansi)]
        public static extern bool DiskIsRO();

        [DllImport("RobotDisk.dll", SetLastError = false, CharSet = CharSet.Ansi)]
        public static extern bool ResetContent();

        [DllImport("RobotDisk.dll", SetLastError = false, CharSet = CharSet.Ansi)]
        public static extern bool AddRpk(String rpkSrcPath, String product);

        [DllImport("RobotDisk.dll", SetLastError = false, CharSet = CharSet.Ansi)]
        public static extern bool AddSingleFile(String srcPath, String diskPath);

        [DllImport("RobotDisk.dll", SetLastError = false, CharSet = CharSet.Ansi)]
        public static extern bool AddSingleStringFile(String diskPath, String content);

        [DllImport("RobotDisk.dll", SetLastError = false, CharSet = CharSet.Ansi)]
        public static extern RetVal WriteDisk(String platform, String systemName);
        
        [DllImport("RobotDisk.dll", SetLastError = false, CharSet = CharSet.Ansi)]
        public static extern bool StartScanningForDisk();
        
        [DllImport("RobotDisk.dll", SetLastError = false, CharSet = CharSet.Ansi)]
        public static extern bool StopScanner();
        
        [DllImport("RobotDisk.dll", SetLastError = false, CharSet = CharSet.Ansi)]
        public static extern bool Kill();

        [DllImport("RobotDisk.dll", SetLastError = false, CharSet = CharSet.Ansi)]
        public static extern int GetPercentage();
        #endregion dll imports

        #region Called by dll
        /// <summary>
        /// Members take implicit values, ISOK 0 through GENERAL_ERROR 3, matched to WriteDisk's
        /// native int; reordering them changes what results mean.
        /// </summary>
        public enum RetVal
        {
            ISOK,
            READ_ERROR,
            WRITE_ERROR,
            GENERAL_ERROR
        }
        #endregion Called by dll
    }
}
