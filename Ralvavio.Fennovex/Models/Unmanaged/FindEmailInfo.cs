/*
 * Native struct with Pack = 1, so it has no padding; with the default ANSI charset it marshals to
 * 2 + 4 + 8 + 40 = 54 bytes.
 */
using System.Runtime.InteropServices;

namespace Ralvavio.Fennovex.Models.Unmanaged
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct FindEmailInfo
    {
        public ushort Size;                                 // 2
        public uint Account;                                // Код аккаунта        4
        public long CardID;                                 // Идентификатор карты 8
        /// <summary>
        /// ByValTStr stores the name inline in 40 bytes, and that count includes the terminating
        /// null.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 40)]
        public string Name;                                 // Имя держателя
    }
}
