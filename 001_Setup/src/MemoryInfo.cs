/*
 * Mirrors Win32 MEMORYSTATUS in sequential layout, so field order must stay; the UIntPtr byte
 * counts are 4 bytes in a 32-bit process and 8 in a 64-bit one.
 */
using System;
using System.Runtime.InteropServices;

namespace Setup
{
    /// <summary>
    /// 内存信息，与Windows的MEMORYSTATUS结构一致
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct MemoryInfo
    {
        public uint dwLength;
        public uint dwMemoryLoad;
        public UIntPtr dwTotalPhys;
        public UIntPtr dwAvailPhys;
        public UIntPtr dwTotalPageFile;
        public UIntPtr dwAvailPageFile;
        public UIntPtr dwTotalVirtual;
        public UIntPtr dwAvailVirtual;
    }
}
