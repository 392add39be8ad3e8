/// <summary>
/// A table-driven CRC-32 over byte arrays. The static constructor fills a 256-entry uint table in a
/// 1024-byte pooled block: each index is bit-reversed, moved into the top byte, run through eight
/// MSB-first shift-and-XOR steps with the polynomial, and the whole word is reversed back. The
/// result is the table for the reflected, LSB-first update used by ComputeCrc and ComputeCrcRange.
/// Each run starts from all ones, updates one byte at a time, and inverts at the end.
/// </summary>
internal abstract class Crc32
{
    static unsafe Crc32()
    {
        Crc32.tableBlock = null;
        Crc32.table = null;
        uint num = 79764919u;
        uint num2 = 0u;
        uint num3 = 0u;
        Crc32.tableBlock = BlockAllocator.AllocateStandardBytes(1024, false);
        PooledBlock block = Crc32.tableBlock;
        Crc32.table = (uint*)((void*)block.baseAddress);
        for (int i = 0; i < 256; i++)
        {
            Crc32.table[i] = (uint)Crc32.ReverseBits8((byte)i) << 24;
            for (int j = 0; j < 8; j++)
            {
                // This is a branch-free mask. If the top bit is set, 0x80000000 - 0x80000000 gives
                // 0, and 0 >> 31 is 0. If the top bit is clear, the subtraction wraps to
                // 0x80000000, which is int.MinValue as a signed value, and the arithmetic shift
                // gives -1, all ones.
                num2 = (uint)((int)((Crc32.table[i] & 2147483648u) - 2147483648u) >> 31);
                // The polynomial is kept only when the bit shifted out was 1. This matches the
                // conditional XOR of bitwise division.
                num3 = ~num2 & num;
                Crc32.table[i] = Crc32.table[i] << 1 ^ num3;
            }
            Crc32.table[i] = Crc32.ReverseBits32(Crc32.table[i]);
        }
    }

    private static uint ReverseBits32(uint value)
    {
        uint num = 0u;
        uint num2 = value;
        for (int i = 0; i < 32; i++)
        {
            num |= (num2 & 1u) << 31 - i;
            num2 >>= 1;
        }
        return num;
    }


    private static byte ReverseBits8(byte value)
    {
        uint num = 0u;
        uint num2 = (uint)value;
        for (int i = 0; i < 8; i++)
        {
            num |= (num2 & 1u) << 7 - i;
            num2 >>= 1;
        }
        return (byte)num;
    }

    internal unsafe static uint ComputeCrcRange(byte[] data, int startIndex, uint length)
    {
        uint num = 0u;
        if (data == null)
        {
            throw new InvalidArgumentException();
        }
        if (data.Length == 0)
        {
            throw new InvalidArgumentException();
        }
        // A startIndex equal to data.Length is rejected even when length is 0.
        if (startIndex < 0 || startIndex >= data.Length)
        {
            throw new InvalidArgumentException();
        }
        // The sum is done in long so that a length near uint.MaxValue can't wrap. Once this
        // passes, length is no larger than data.Length, so the int cast in the loop is exact.
        if ((long)startIndex + (long)((ulong)length) > (long)data.Length)
        {
            throw new InvalidArgumentException();
        }
        num = uint.MaxValue;
        for (int i = 0; i < (int)((ulong)length); i++)
        {
            // The low byte of the running value XOR the data byte picks the table entry. The rest
            // of the value shifts down by 8.
            num = (num >> 8 ^ Crc32.table[(int)((num ^ (uint)data[startIndex + i]) & 255u)]);
        }
        num ^= uint.MaxValue;
        return num;
    }

    internal unsafe static uint ComputeCrc(byte[] data)
    {
        uint num = 0u;
        if (data == null)
        {
            throw new InvalidArgumentException();
        }
        if (data.Length == 0)
        {
            throw new InvalidArgumentException();
        }
        num = uint.MaxValue;
        for (int i = 0; i < data.Length; i++)
        {
            num = (num >> 8 ^ Crc32.table[(int)((num ^ (uint)data[i]) & 255u)]);
        }
        num ^= uint.MaxValue;
        return num;
    }

    private static PooledBlock tableBlock;

    private static unsafe uint* table;
}
