/*
 * Packed native struct: a 2-byte size followed by a 256-byte inline file name, 258 bytes in total
 * with the default ANSI charset.
 */
using System.Runtime.InteropServices;

namespace Ralvavio.Fennovex.Models.Unmanaged
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PImageInfo
    {
        public ushort Size;                                     // 2
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string FileName;                                 // Имя файла картинки
    }
}
