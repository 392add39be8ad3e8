/*
 * Computes the reflected, table-driven CRC-32 of a whole byte array or of a range within one. The
 * static constructor builds a 256-entry lookup table once, in a pooled 1024-byte buffer. Both
 * compute methods start the CRC at all ones, do one table lookup per byte, and XOR the result with
 * all ones.
 */
using System.Windows.Forms;
internal abstract class Crc32 {
    /// <summary>
    /// Points into the memory of tableBuffer, and the buffer is kept in the field beside it.
    /// </summary>
    private static unsafe uint* table;
    private static PooledBuffer tableBuffer = null;
    static unsafe Crc32() {
        tableBuffer = null;
        table = null;
        uint polynomial = 0x04c11db7;
        uint mask = 0x00000000;
        uint term = 0x00000000;
        tableBuffer = MemoryPool.RentBytes(1024, false);
        table = (uint*)tableBuffer.dataPointer;
        for(int index = 0; index < 256; index++) {
            // Each entry is built most-significant-bit first from the bit-reversed index, then
            // reversed back at the end, which gives the reflected table; for example, index 1
            // starts as 0x80000000.
            table[index] = (uint)ReverseBits8((byte)index) << 24;
            for(int bit = 0; bit < 8; bit++) {
                // This tests the top bit without branching. If the bit is set, the subtraction
                // gives 0, so mask is 0 and term is the polynomial. If it is clear, the
                // subtraction gives 0x80000000, which as an int shifts right to all ones, so term
                // is 0.
                mask = (uint)((int)((table[index] & 2147483648) - 2147483648) >> 31);
                term = ~mask & polynomial;
                table[index] = (table[index] << 1) ^ term;
            }
            table[index] = Crc32.ReverseBits32(table[index]);
        }
    }
    private static uint ReverseBits32(uint value) {
        uint result = 0x00000000;
        uint remaining = value;
        for(int bit = 0; bit < 32; bit++) {
            result |= ((remaining & (uint)1) << (31 - bit));
            remaining >>= 1;
        }
        return result;
    }
    private static byte ReverseBits8(byte value) {
        uint result = 0x00000000;
        uint remaining = value;
        for(int bit = 0; bit < 8; bit++) {
            result |= ((remaining & (uint)1) << (7 - bit));
            remaining >>= 1;
        }
        return ((byte)result);
    }
    /// <exception cref="NullArgumentFault">Thrown when the bytes parameter is <see langword="null" />.</exception>
    /// <exception cref="NullArgumentFault">Thrown when the bytes parameter is an empty array.</exception>
    /// <exception cref="NullArgumentFault">Thrown when the index parameter is negative.</exception>
    /// <exception cref="NullArgumentFault">Thrown when index+count &gt; bytes.Length length.</exception>
    internal static unsafe uint ComputeCrc32Range(byte[] bytes, int index, uint count) {
        uint crc = 0u;
        if(bytes == null) {
            throw new NullArgumentFault();
        }
        if(bytes.Length == 0) {
            throw new NullArgumentFault();
        }
        // An index equal to bytes.Length is rejected even when count is 0.
        if(index < 0 || index >= bytes.Length) {
            throw new NullArgumentFault();
        }
        // An int plus a uint is evaluated as a long, so a very large count cannot wrap around and
        // pass this check.
        if(index + count > bytes.Length) {
            throw new NullArgumentFault();
        }
        // When count is 0 the loop does not run, and the method returns 0xffffffff ^ 0xffffffff,
        // which is 0.
        crc = 0xffffffff;
        for(int offset = 0; offset < count; offset++) {
            // The low byte of the running CRC, XORed with the input byte, selects the table entry;
            // the CRC shifts right because the table is reflected.
            crc = (crc >> 8) ^ table[(int)(uint)((crc ^ (uint)(int)bytes[index + offset]) & 255u)];
        }
        crc = crc ^ 0xffffffff;
        return crc;
    }
    /// <exception cref="NullArgumentFault">Thrown when the bytes parameter is <see langword="null" />.</exception>
    /// <exception cref="NullArgumentFault">Thrown when the bytes parameter is an empty array.</exception>
    internal static unsafe uint ComputeCrc32(byte[] bytes) {
        uint crc = 0u;
        if(bytes == null) {
            throw new NullArgumentFault();
        }
        // An empty array throws rather than producing a CRC value.
        if(bytes.Length == 0) {
            throw new NullArgumentFault();
        }
        crc = 0xffffffff;
        for(int i = 0; i < bytes.Length; i++) {
            crc = (crc >> 8) ^ table[(int)(uint)((crc ^ (uint)(int)bytes[i]) & 255u)];
        }
        crc = crc ^ 0xffffffff;
        return crc;
    }
}
