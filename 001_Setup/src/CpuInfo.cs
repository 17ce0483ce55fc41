/*
 * Mirrors the Win32 SYSTEM_INFO struct field by field in sequential layout, so native code can
 * fill it directly; field order and types must not change. The IntPtr and UIntPtr fields change
 * size with process bitness, as the native pointer fields do.
 */
using System;
using System.Runtime.InteropServices;

namespace Setup
{
    /// <summary>
    /// CPU信息，与Windows的SYSTEM_INFO结构一致
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct CpuInfo
    {
        public ushort wProcessorArchitecture;
        public ushort wReserved;
        public uint dwPageSize;
        public IntPtr lpMinimumApplicationAddress;
        public IntPtr lpMaximumApplicationAddress;
        public UIntPtr dwActiveProcessorMask;
        public uint dwNumberOfProcessors;
        public uint dwProcessorType;
        public uint dwAllocationGranularity;
        public ushort wProcessorLevel;
        public ushort wProcessorRevision;
    }
}
