using System.Runtime.InteropServices;

namespace Ralvavio.Fennovex.Models.Unmanaged
{
    /// <summary>
    /// Информация о карте для кассы, 1164 байта.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PCard29Info
    {
        /// <summary>
        /// Pack = 1 leaves no padding, so the size is 2 + 6 flag bytes + 256 + 40 + 8 + 4 + 4 + 2 +
        /// 2 + 8 + 8×8 + 3×256 = 1164 bytes, at one byte per character under the default ANSI
        /// charset. Changing a field's order, type or SizeConst moves every later offset.
        /// </summary>
        public ushort Size;                                 // 2
        public byte Deleted;                                // Карта удалена     1
        public byte NeedWithdraw;                           // Карту нужно изъять 1
        public byte Expired;                                // Срок действия истёк 1
        public byte Invalid;                                // Карта недействительна 1
        public byte ManagerConfirm;                         // Нужно подтверждение менеджера 1
        public byte Locked;                                 // Карта заблокирована 1
        /// <summary>
        /// A ByValTStr buffer reserves one slot for the terminator, so longer strings are cut to
        /// 255 characters.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string WhyLock;                              // Причина блокировки
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 40)]
        public string Holder;                               // Имя держателя
        public long HolderId;                               // Идентификатор держателя 8
        public uint Account;                                // Код аккаунта 4
        public uint UnpayType;                              // Тип неплательщика 4
        public ushort Bonus;                                // Бонус 2
        public ushort Discount;                             // Скидка 2
        public long MaxDiscount;                            // Максимальная скидка 8
        public long Summa;                                  // Сумма на карте 8
        public long Summa2;                                 // 8
        public long Summa3;                                 // 8
        public long Summa4;                                 // 8
        public long Summa5;                                 // 8
        public long Summa6;                                 // 8
        public long Summa7;                                 // 8
        public long Summa8;                                 // 8
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string Comment;                              // Комментарий
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string ScreenComment;                        // Комментарий для экрана
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string PrintComment;                         // Комментарий для печати
    }
}
