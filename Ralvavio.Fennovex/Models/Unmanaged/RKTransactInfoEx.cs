/*
 * Mirrors a native transaction record byte for byte: Sequential layout with Pack = 1 puts the
 * fields in declared order with no padding, so their order and types must not change. The size
 * adds up to 122: 42 bytes from Size through RKCheck, then eight VAT sum and percent pairs of 10
 * bytes each.
 */
using System.Runtime.InteropServices;

namespace Ralvavio.Fennovex.Models.Unmanaged
{
    /// <summary>
    /// Транзакция по карте от кассы, 122 байта.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct RKTransactInfoEx
    {
        public ushort Size;                                 // 2
        /// <summary>
        /// With no padding, Card starts at offset 2 and OwnerId at offset 10.
        /// </summary>
        public long Card;                                   // Номер карты 8
        public long OwnerId;                                // Идентификатор владельца 8
        public uint Account;                                // Код аккаунта 4
        public byte Kind;                                   // Вид транзакции 1
        public long Summa;                                  // Сумма 8
        public ushort Restaurant;                           // Код ресторана 2
        public uint RKDate;                                 // Дата 4
        public byte RKUnit;                                 // Касса 1
        public uint RKCheck;                                // Номер чека 4
        public long VatSum1;                                // Сумма НДС 8
        public ushort VatPercent1;                          // Ставка НДС 2
        /// <summary>
        /// Pairs 2 to 8 have the same layout as pair 1.
        /// </summary>
        public long VatSum2;
        public ushort VatPercent2;
        public long VatSum3;
        public ushort VatPercent3;
        public long VatSum4;
        public ushort VatPercent4;
        public long VatSum5;
        public ushort VatPercent5;
        public long VatSum6;
        public ushort VatPercent6;
        public long VatSum7;
        public ushort VatPercent7;
        public long VatSum8;
        public ushort VatPercent8;
    }
}
