/*
 * Builds a set of precomputed lookup tables once per process in a static constructor, all packed
 * into a single 5717248-byte block. It also keeps six queues of reusable memory blocks, each of
 * one fixed size. Each Rent method takes a block from its queue and clears it, or allocates a new
 * one when the queue is empty. The matching Return method checks the block's size before putting
 * it back, so a block must go back to the pool of the size it came from. ImageFilters runs
 * neighbourhood filters over packed 32-bit pixels from a source buffer into a separate destination
 * buffer. Their optional blend step reads ImageLookupTables.ClampTable, so a blend may trigger the
 * one-time table build.
 */
using System;

/// <summary>
/// The table pointers below are fixed offsets into the one block held by tableBlock, laid out back
/// to back in the order the static constructor assigns them. A read past the end of one table lands
/// in the next table rather than failing, so every index must stay within its own table's length.
/// </summary>
internal sealed class ImageLookupTables
{
    // Pools of reusable memory blocks, one per block size
    private static SegmentQueue<PooledBlock> pool2M;
    private static SegmentQueue<PooledBlock> pool768;
    private static SegmentQueue<PooledBlock> pool4K;
    private static SegmentQueue<PooledBlock> pool1K;
    private static SegmentQueue<PooledBlock> pool16M;
    private static SegmentQueue<PooledBlock> poolVariable;

    /// <summary>
    /// ReturnVariableBuffer compares against the value this field has when a block is returned, so
    /// after a change a block rented under the old size may be refused.
    /// </summary>
    internal static int VariableBufferSize;     // Size in bytes of the blocks in the variable pool

    // Single memory chunk that holds all lookup tables below
    private static PooledBlock tableBlock;

    // The purpose of these lookup tables is to accelerate a number of imaging functions

    internal static unsafe uint* SquareTable;       // i * i for i < 8192
    internal static unsafe byte* SqrtByteTable;     // rounded square root, clamped to 255
    internal static unsafe uint* SqrtFixedTable;    // square root scaled by 2^20, clamped to 2^28
    internal static unsafe double* BlueWeights;     // Intensity contribution of blue component
    internal static unsafe double* GreenWeights;    // Intensity contribution of green component
    internal static unsafe double* RedWeights;      // Intensity contribution of red component
    internal static unsafe short* CrToRed;
    internal static unsafe short* CrToGreen;
    internal static unsafe short* CbToGreen;
    internal static unsafe short* CbToBlue;
    internal static unsafe byte* ClampedCr;
    internal static unsafe byte* ClampedCb;
    internal static unsafe double* SepiaRedR;
    internal static unsafe double* SepiaRedG;
    internal static unsafe double* SepiaRedB;
    internal static unsafe double* SepiaGreenR;
    internal static unsafe double* SepiaGreenG;
    internal static unsafe double* SepiaGreenB;
    internal static unsafe double* SepiaBlueR;
    internal static unsafe double* SepiaBlueG;
    internal static unsafe double* SepiaBlueB;
    internal static unsafe double* GrayRamp;
    /// <summary>
    /// The shade, highlight and linear curve tables are each 4096 rows of 256 bytes, with an entry
    /// at row * 256 + input value.
    /// </summary>
    internal static unsafe byte* ShadeCurveTable;
    internal static unsafe byte* HighlightCurveTable;
    internal static unsafe byte* LinearCurveTable;
    /// <summary>
    /// ScaleTable is 1025 rows of 256 doubles; row r, column c holds c * (1024 - r) / 1024.
    /// </summary>
    internal static unsafe double* ScaleTable;
    internal static unsafe byte* ClampTable;
    /// <summary>
    /// Each StepN table holds 256 * N bytes, for N from 11 down to 2.
    /// </summary>
    internal static unsafe byte* Step11Table;
    internal static unsafe byte* Step10Table;
    internal static unsafe byte* Step9Table;
    internal static unsafe byte* Step8Table;
    internal static unsafe byte* Step7Table;
    internal static unsafe byte* Step6Table;
    internal static unsafe byte* Step5Table;
    internal static unsafe byte* Step4Table;
    internal static unsafe byte* Step3Table;
    internal static unsafe byte* Step2Table;

    /// <summary>
    /// Runs once, before the first use of any static member. If the block allocation returns null,
    /// the InvalidStateException reaches that first caller wrapped in a
    /// TypeInitializationException, and later uses of the type fail the same way.
    /// </summary>
    static unsafe ImageLookupTables()
    {
        pool2M = null;
        pool768 = null;
        pool4K = null;
        pool1K = null;
        pool16M = null;
        poolVariable = null;
        VariableBufferSize = 0;
        tableBlock = null;
        SquareTable = null;
        SqrtByteTable = null;
        SqrtFixedTable = null;
        BlueWeights = null;
        GreenWeights = null;
        RedWeights = null;
        CrToRed = null;
        CrToGreen = null;
        CbToGreen = null;
        CbToBlue = null;
        ClampedCr = null;
        ClampedCb = null;
        SepiaRedR = null;
        SepiaRedG = null;
        SepiaRedB = null;
        SepiaGreenR = null;
        SepiaGreenG = null;
        SepiaGreenB = null;
        SepiaBlueR = null;
        SepiaBlueG = null;
        SepiaBlueB = null;
        GrayRamp = null;
        ShadeCurveTable = null;
        HighlightCurveTable = null;
        LinearCurveTable = null;
        ScaleTable = null;
        ClampTable = null;
        Step11Table = null;
        Step10Table = null;
        Step9Table = null;
        Step8Table = null;
        Step7Table = null;
        Step6Table = null;
        Step5Table = null;
        Step4Table = null;
        Step3Table = null;
        Step2Table = null;

        uint fixedValue = 0;
        int mask = 0;
        byte* cursor = null;
        double value = 0;
        int level = 0;
        byte* lastShadeRow = null;
        byte* lastHighlightRow = null;
        int step = 0;
        double* doubleCursor = null;
        // The pools start empty; no pooled block is allocated until the first Rent call for that
        // size.
        pool2M = new SegmentQueue<PooledBlock>();
        pool4K = new SegmentQueue<PooledBlock>();
        pool1K = new SegmentQueue<PooledBlock>();
        pool16M = new SegmentQueue<PooledBlock>();
        poolVariable = new SegmentQueue<PooledBlock>();
        pool768 = new SegmentQueue<PooledBlock>();
        // With 52 bytes, ReturnVariableBuffer expects a blockCount of (52 >> 4) + 1 = 4.
        VariableBufferSize = 52;
        // 5717248 is exactly the sum of the tables laid out below: 13 double tables of 2048 bytes,
        // ScaleTable 2099200, ClampTable 65536, SquareTable 32768, SqrtFixedTable 262144, four
        // short tables of 512 bytes, two clamped chroma tables of 512 bytes, SqrtByteTable 65536,
        // three curve tables of 1048576 each, and the step tables 16640. Step2Table therefore ends
        // at the last byte of the block.
        tableBlock = BlockAllocator.AllocateStandardBytes(5717248, true);
        if (tableBlock == null)
        {
            throw new InvalidStateException();
        }
        // Each table starts where the previous one ends; an offset is the previous table's element
        // count times its element size, such as 256 * 8 bytes for 256 doubles.
        GrayRamp = (double*) tableBlock.baseAddress;
        BlueWeights = (double*) ((IntPtr) GrayRamp + 256 * 8);
        GreenWeights = (double*) ((IntPtr) BlueWeights + 256 * 8);
        RedWeights = (double*) ((IntPtr) GreenWeights + 256 * 8);
        SepiaRedR = (double*) ((IntPtr) RedWeights + 256 * 8);
        SepiaRedG = (double*) ((IntPtr) SepiaRedR + 256 * 8);
        SepiaRedB = (double*) ((IntPtr) SepiaRedG + 256 * 8);
        SepiaGreenR = (double*) ((IntPtr) SepiaRedB + 256 * 8);
        SepiaGreenG = (double*) ((IntPtr) SepiaGreenR + 256 * 8);
        SepiaGreenB = (double*) ((IntPtr) SepiaGreenG + 256 * 8);
        SepiaBlueR = (double*) ((IntPtr) SepiaGreenB + 256 * 8);
        SepiaBlueG = (double*) ((IntPtr) SepiaBlueR + 256 * 8);
        SepiaBlueB = (double*) ((IntPtr) SepiaBlueG + 256 * 8);

        // Entry i of each weight table is the coefficient times i, so a weighted sum of three
        // channels becomes three lookups and two additions. The luma weights 0.299, 0.587 and
        // 0.114 add up to 1, so red, green and blue all at 200 give 59.8 + 117.4 + 22.8 = 200.
        for (int intensity = 0; intensity < 256; intensity++)
        {
            value = intensity;
            // For example, 0 gives about 0.1667 and 255 gives about 85.1667; adding three such
            // entries gives the mean of the three values plus 0.5.
            GrayRamp[intensity] = (value + 0.5) / 3.0;
            BlueWeights[intensity] = 0.114 * value;
            GreenWeights[intensity] = 0.587 * value;
            RedWeights[intensity] = 0.299 * value;
            // The nine Sepia tables hold the nine coefficients of a 3 by 3 colour matrix, each
            // pre-multiplied by every intensity in the same way as the luma weights.
            SepiaRedR[intensity] = 0.393 * value;
            SepiaRedG[intensity] = 0.349 * value;
            SepiaRedB[intensity] = 0.272 * value;
            SepiaGreenR[intensity] = 0.769 * value;
            SepiaGreenG[intensity] = 0.686 * value;
            SepiaGreenB[intensity] = 0.534 * value;
            SepiaBlueR[intensity] = 0.189 * value;
            SepiaBlueG[intensity] = 0.168 * value;
            SepiaBlueB[intensity] = 0.131 * value;
        }

        // Row 0 is written as the identity (factor 1), rows 1 to 1023 use factor (1024 - row) /
        // 1024, and row 1024 is all zeros (factor 0). For example, row 512, column 200 holds 200 *
        // 512 / 1024 = 100.
        ScaleTable = (double*) ((IntPtr) SepiaBlueB + 256 * 8);
        doubleCursor = ScaleTable;
        for (int column = 0; column < 256; column++)
        {
            *doubleCursor = column;
            doubleCursor++;
        }
        for (int row = 1; row < 1024; row++)
        {
            value = (1024 - row) / 1024.0;
            for (int column = 0; column < 256; column++)
            {
                *doubleCursor = column * value;
                doubleCursor++;
            }
        }
        for (int column = 0; column < 256; column++)
        {
            *doubleCursor = 0.0;
            doubleCursor++;
        }

        // ClampTable is indexed by (a << 8) | b and holds that 16-bit value divided by 255
        // (truncated, capped at 255); index 0 is written separately because the loop starts at 1.
        ClampTable = (byte*) ((IntPtr) ScaleTable + 2099200);
        cursor = ClampTable;
        *cursor = 0;
        cursor++;
        // Only entries from 65280 up exceed 255 before capping (65280 / 255 = 256), so the cap
        // changes just the last 256 entries.
        for (int index = 1; index < 65536; index++)
        {
            *cursor = (byte) Math.Min(index / 255, 255);
            cursor++;
        }

        SquareTable = (uint*) ((IntPtr) ClampTable + 65536);
        // The loop fills entries 1 to 8191, and entry 0 is not written here. The largest entry,
        // 8191 * 8191 = 67092481, fits in a uint.
        for (int index = 1; index < 8192; index++)
        {
            SquareTable[index] = (uint) (index * index);
        }

        SqrtFixedTable = (uint*) ((IntPtr) SquareTable + 8192 * 4);
        for (int index = 1; index < 65536; index++)
        {
            // Each entry is sqrt(index) * 2^20 rounded to the nearest integer; for example, index
            // 4 gives 2 * 1048576 = 2097152. As with SquareTable, entry 0 is not written by this
            // loop.
            fixedValue = (uint) (0.5 + (Math.Sqrt(index) * 1048576.0));
            // This is a branchless minimum with 2^28: the shift gives -1 when the value is below
            // 268435456 and 0 otherwise, and the next line keeps the value for -1 or takes the cap
            // for 0.
            mask = (((int) fixedValue) - 268435456) >> 31;
            fixedValue = ((uint) (~mask & 268435456)) | ((uint) mask & fixedValue);
            SqrtFixedTable[index] = fixedValue;
        }

        // Each of these four tables holds 256 shorts indexed by a chroma byte taken as byte - 128,
        // and their coefficients are those of the JFIF YCbCr-to-RGB conversion.
        CrToRed = (short*) ((IntPtr) SqrtFixedTable + 65536 * 4);
        CrToGreen = (short*) ((IntPtr) CrToRed + 256 * 2);
        CbToGreen = (short*) ((IntPtr) CrToGreen + 256 * 2);
        CbToBlue = (short*) ((IntPtr) CbToGreen + 256 * 2);
        ClampedCr = (byte*) ((IntPtr) CbToBlue + 256 * 2);
        ClampedCb = (byte*) ((IntPtr) ClampedCr + 512);
        for (int index = 0; index < 256; index++)
        {
            value = index - 128;
            // The short cast truncates toward zero: Cr = 255 gives 127 * 1.402 = 178.05, stored as
            // 178, and Cr = 0 gives -179.456, stored as -179.
            CrToRed[index] = (short) (1.402 * value);
            CrToGreen[index] = (short) (-0.71414 * value);
            CbToGreen[index] = (short) (-0.34414 * value);
            CbToBlue[index] = (short) (1.772 * value);
        }
        // ClampedCr and ClampedCb are indexed by a signed difference plus 255, covering
        // differences -255 to 256. Each entry is 0.713 or 0.564 times the difference plus 128,
        // truncated and clamped to 0..255. For ClampedCr, index 0 gives -53, stored as 0; index
        // 255 gives 128; and index 510 gives 309, stored as 255.
        for (int index = 0; index < 512; index++)
        {
            value = index - 255;
            level = (int) ((0.713 * value) + 128.0);
            // This clamp idiom is used throughout the constructor: level >> 31 is -1 only for a
            // negative level, so this line turns negatives into 0. Next, (255 - level) >> 31 is -1
            // only above 255, because subtraction binds before the shift, and the following line
            // then picks 255 over level.
            level = ~(level >> 31) & level;
            mask = 255 - level >> 31;
            ClampedCr[index] = (byte) ((~mask & level) | (mask & 255));
            level = (int) ((0.564 * value) + 128.0);
            level = ~(level >> 31) & level;
            mask = 255 - level >> 31;
            ClampedCb[index] = (byte) ((~mask & level) | (mask & 255));
        }

        SqrtByteTable = (byte*) ((IntPtr) ClampedCb + 512);
        for (int index = 1; index < 65536; index++)
        {
            // Each entry is the square root rounded to the nearest integer and capped at 255:
            // index 100 gives 10, and index 65535 rounds to 256, stored as 255. Entry 0 is not
            // written by this loop.
            fixedValue = (uint) (0.5 + Math.Sqrt(index));
            mask = (int) fixedValue - 255 >> 31;
            fixedValue = ((uint) (~mask & 255)) | ((uint) mask & fixedValue);
            SqrtByteTable[index] = (byte) fixedValue;
        }

        // Row 4095 is written first as all zeros and row 0 as the identity. Rows 1 to 4086 come
        // from MathUtil.Power with exponent 1 + row * 0.0005, rising from 1.0005 to 3.043. Rows
        // 4087 to 4094 fade the last computed row toward zero.
        ShadeCurveTable = (byte*) ((IntPtr) SqrtByteTable + 65536);
        cursor = (byte*) ((IntPtr) ShadeCurveTable + 4095 * 256);
        for (int column = 0; column < 256; column++)
        {
            *cursor = 0;
            cursor++;
        }
        cursor = ShadeCurveTable;
        for (int column = 0; column < 256; column++)
        {
            *cursor = (byte) column;
            cursor++;
        }
        for (int row = 1; row < 4087; row++)
        {
            for (int column = 0; column < 256; column++)
            {
                value = 255.0 * MathUtil.Power(column / 255.0, 1.0 + (row * 0.0005));
                level = (int) value;
                level = ~(level >> 31) & level;
                mask = 255 - level >> 31;
                *cursor = (byte) ((~mask & level) | (mask & 255));
                cursor++;
            }
        }
        // When the previous loop ends, cursor sits at the start of row 4087, so this points at row
        // 4086, the last row that loop computed.
        lastShadeRow = (byte*) ((IntPtr) cursor - 256);
        for (int row = 4087; row < 4095; row++)
        {
            // Here step = row - 4086, so rows 4087 to 4094 remove 1 to 8 ninths of row 4086, and
            // the zero row 4095 acts as the ninth step. For example, 90 becomes 80, 70, ..., 10
            // and then 0.
            step = 8 - (4095 - row) + 1;
            for (int column = 0; column < 256; column++)
            {
                value = lastShadeRow[column] - (lastShadeRow[column] / 9.0) * step;
                level = (int) value;
                level = ~(level >> 31) & level;
                mask = 255 - level >> 31;
                *cursor = (byte) ((~mask & level) | (mask & 255));
                cursor++;
            }
        }

        // This table has the same layout as ShadeCurveTable, except that row 4095 is all 255 and
        // rows 1 to 4086 use exponent 1 - row / 2560, which falls as the row rises.
        HighlightCurveTable = (byte*) ((IntPtr) ShadeCurveTable + 256 * 4096);
        cursor = (byte*) ((IntPtr) HighlightCurveTable + 4095 * 256);
        for (int column = 0; column < 256; column++)
        {
            *cursor = 255;
            cursor++;
        }
        cursor = HighlightCurveTable;
        for (int column = 0; column < 256; column++)
        {
            *cursor = (byte) column;
            cursor++;
        }
        for (int row = 1; row < 4087; row++)
        {
            for (int column = 0; column < 256; column++)
            {
                value = 255.0 * MathUtil.Power(column / 255.0, 1.0 - ((row / 10.0) * (1.0 / 256.0)));
                level = (int) value;
                level = ~(level >> 31) & level;
                mask = 255 - level >> 31;
                *cursor = (byte) ((~mask & level) | (mask & 255));
                cursor++;
            }
        }
        lastHighlightRow = (byte*) ((IntPtr) cursor - 256);
        for (int row = 4087; row < 4095; row++)
        {
            step = 8 - (4095 - row) + 1;
            for (int column = 0; column < 256; column++)
            {
                // Rows 4087 to 4094 move row 4086 toward 255 in ninths: 165 becomes 175, 185, ...,
                // 245, then 255 in row 4095. Only the upper clamp is applied because the value
                // never falls below the byte it starts from.
                value = lastHighlightRow[column] + ((255.0 - lastHighlightRow[column]) / 9.0) * step;
                level = (int) value;
                mask = 255 - level >> 31;
                *cursor = (byte) ((~mask & level) | (mask & 255));
                cursor++;
            }
        }

        LinearCurveTable = (byte*) ((IntPtr) HighlightCurveTable + 256 * 4096);
        cursor = LinearCurveTable;
        for (int column = 0; column < 256; column++)
        {
            *cursor = (byte) column;
            cursor++;
        }
        for (int row = 1; row < 4096; row++)
        {
            for (int column = 0; column < 256; column++)
            {
                // Rows 1 to 4095 scale the distance from 128 by row * 0.005. Row 200 reproduces
                // the identity, and row 400 doubles the spread: 160 gives 192, and 200 gives 272,
                // clamped to 255. Row 0 was set to the identity instead, where this formula would
                // give 128 for every column.
                value = 128.0 + (row * 0.005 * (column - 128));
                level = (int) value;
                level = ~(level >> 31) & level;
                mask = 255 - level >> 31;
                *cursor = (byte) ((~mask & level) | (mask & 255));
                cursor++;
            }
        }

        // Step11Table has 11 * 256 = 2816 bytes. Entry 0 is 0, entries 1 to 2803 are round(i / 11
        // + 0.5), and every entry from 2804 (11 * 255 - 1) to the end is 255.
        Step11Table = (byte*) ((IntPtr) LinearCurveTable + 256 * 4096);
        *Step11Table = 0;
        for (int index = 1; index < 2804; index++)
        {
            // For example, index 1 gives round(0.59) = 1, and index 2803 gives round(255.32) =
            // 255.
            Step11Table[index] = (byte) Math.Round((index / 11.0) + 0.5);
        }
        for (int index = 2804; index < 2816; index++)
        {
            Step11Table[index] = 255;
        }

        // Same pattern as Step11Table with divisor 10: 2560 bytes, with 255 from index 2549.
        Step10Table = (byte*) ((IntPtr) Step11Table + 2816);
        *Step10Table = 0;
        for (int index = 1; index < 2549; index++)
        {
            Step10Table[index] = (byte) Math.Round((index / 10.0) + 0.5);
        }
        for (int index = 2549; index < 2560; index++)
        {
            Step10Table[index] = 255;
        }

        // Divisor 9: 2304 bytes, with 255 from index 9 * 255 - 1 = 2294.
        Step9Table = (byte*) ((IntPtr) Step10Table + 2560);
        *Step9Table = 0;
        for (int index = 1; index < 2294; index++)
        {
            Step9Table[index] = (byte) Math.Round((index / 9.0) + 0.5);
        }
        for (int index = 2294; index < 2304; index++)
        {
            Step9Table[index] = 255;
        }

        Step8Table = (byte*) ((IntPtr) Step9Table + 2304);
        *Step8Table = 0;
        for (int index = 1; index < 2039; index++)
        {
            Step8Table[index] = (byte) Math.Round((index / 8.0) + 0.5);
        }
        for (int index = 2039; index < 2048; index++)
        {
            Step8Table[index] = 255;
        }

        // Divisor 7: 1792 bytes, with 255 from index 1784; the remaining tables follow the same
        // rule down to divisor 2.
        Step7Table = (byte*) ((IntPtr) Step8Table + 2048);
        *Step7Table = 0;
        for (int index = 1; index < 1784; index++)
        {
            Step7Table[index] = (byte) Math.Round((index / 7.0) + 0.5);
        }
        for (int index = 1784; index < 1792; index++)
        {
            Step7Table[index] = 255;
        }

        Step6Table = (byte*) ((IntPtr) Step7Table + 1792);
        *Step6Table = 0;
        for (int index = 1; index < 1529; index++)
        {
            Step6Table[index] = (byte) Math.Round((index / 6.0) + 0.5);
        }
        for (int index = 1529; index < 1536; index++)
        {
            Step6Table[index] = 255;
        }

        Step5Table = (byte*) ((IntPtr) Step6Table + 1536);
        *Step5Table = 0;
        for (int index = 1; index < 1274; index++)
        {
            Step5Table[index] = (byte) Math.Round((index / 5.0) + 0.5);
        }
        for (int index = 1274; index < 1280; index++)
        {
            Step5Table[index] = 255;
        }

        Step4Table = (byte*) ((IntPtr) Step5Table + 1280);
        *Step4Table = 0;
        for (int index = 1; index < 1019; index++)
        {
            Step4Table[index] = (byte) Math.Round((index / 4.0) + 0.5);
        }
        for (int index = 1019; index < 1024; index++)
        {
            Step4Table[index] = 255;
        }

        Step3Table = (byte*) ((IntPtr) Step4Table + 1024);
        *Step3Table = 0;
        for (int index = 1; index < 764; index++)
        {
            Step3Table[index] = (byte) Math.Round((index / 3.0) + 0.5);
        }
        for (int index = 764; index < 768; index++)
        {
            Step3Table[index] = 255;
        }

        Step2Table = (byte*) ((IntPtr) Step3Table + 768);
        *Step2Table = 0;
        for (int index = 1; index < 509; index++)
        {
            // Math.Round without a mode rounds halves to even, so index 2 gives round(1.5) = 2,
            // index 4 gives round(2.5) = 2, and index 6 gives round(3.5) = 4. Index 508 gives
            // round(254.5) = 254.
            Step2Table[index] = (byte) Math.Round((index / 2.0) + 0.5);
        }
        for (int index = 509; index < 512; index++)
        {
            Step2Table[index] = 255;
        }
    }

    /// <summary>
    /// A reused block is cleared with ClearAll before it is handed out; a newly allocated one does
    /// not go through ClearAll.
    /// </summary>
    internal static PooledBlock RentVariableBuffer()
    {
        PooledBlock block = null;

        block = poolVariable.Dequeue();
        if (block == null)
        {
            block = BlockAllocator.AllocateStandardBytes(VariableBufferSize, true);
        }
        else
        {
            block.ClearAll();
        }

        return block;
    }

    /// <summary>
    /// Rejects null and any block whose blockCount differs from the expected count for
    /// VariableBufferSize before queueing it for reuse.
    /// </summary>
    internal static void ReturnVariableBuffer(PooledBlock block)
    {
        bool added = false;

        if (block == null)
        {
            throw new InvalidArgumentException();
        }
        if (block.blockCount != (VariableBufferSize >> 4) + 1)
        {
            throw new InvalidArgumentException();
        }
        poolVariable.Enqueue(block, ref added);
    }

    /// <summary>
    /// Same rent pattern as RentVariableBuffer, with blocks of 16777216 bytes.
    /// </summary>
    internal static PooledBlock Rent16MBuffer()
    {
        PooledBlock block = null;

        block = pool16M.Dequeue();
        if (block == null)
        {
            block = BlockAllocator.AllocateStandardBytes(16777216, true);
        }
        else
        {
            block.ClearAll();
        }

        return block;
    }

    /// <summary>
    /// 1048576 is 16777216 / 16. The other fixed-size Return methods check the same
    /// byte-size-over-16 count (4096 gives 256, 768 gives 48, 2097152 gives 131072), except
    /// Return1KBuffer.
    /// </summary>
    internal static void Return16MBuffer(PooledBlock block)
    {
        bool added = false;

        if (block == null)
        {
            throw new InvalidArgumentException();
        }
        if (block.blockCount != 1048576)
        {
            throw new InvalidArgumentException();
        }
        pool16M.Enqueue(block, ref added);
    }

    /// <summary>
    /// Same rent pattern as RentVariableBuffer, with 4096-byte blocks.
    /// </summary>
    internal static PooledBlock Rent4KBuffer()
    {
        PooledBlock block = null;

        block = pool4K.Dequeue();
        if (block == null)
        {
            block = BlockAllocator.AllocateStandardBytes(4096, true);
        }
        else
        {
            block.ClearAll();
        }

        return block;
    }

    internal static void Return4KBuffer(PooledBlock block)
    {
        bool added = false;

        if (block == null)
        {
            throw new InvalidArgumentException();
        }
        if (block.blockCount != 256)
        {
            throw new InvalidArgumentException();
        }
        pool4K.Enqueue(block, ref added);
    }

    internal static PooledBlock Rent1KBuffer()
    {
        PooledBlock block = null;

        block = pool1K.Dequeue();
        if (block == null)
        {
            block = BlockAllocator.AllocateStandardBytes(1024, true);
        }
        else
        {
            block.ClearAll();
        }

        return block;
    }

    /// <summary>
    /// Unlike the other Return methods, this one checks byteLength against 1024 rather than
    /// blockCount.
    /// </summary>
    internal static void Return1KBuffer(PooledBlock block)
    {
        bool added = false;

        if (block == null)
        {
            throw new InvalidArgumentException();
        }
        if (block.byteLength != 1024)
        {
            throw new InvalidArgumentException();
        }
        pool1K.Enqueue(block, ref added);
    }

    /// <summary>
    /// Same rent pattern as RentVariableBuffer, with 768-byte blocks.
    /// </summary>
    internal static PooledBlock Rent768Buffer()
    {
        PooledBlock block = null;

        block = pool768.Dequeue();
        if (block == null)
        {
            block = BlockAllocator.AllocateStandardBytes(768, true);
        }
        else
        {
            block.ClearAll();
        }

        return block;
    }

    internal static void Return768Buffer(PooledBlock block)
    {
        bool added = false;

        if (block == null)
        {
            throw new InvalidArgumentException();
        }
        if (block.blockCount != 48)
        {
            throw new InvalidArgumentException();
        }
        pool768.Enqueue(block, ref added);
    }

    /// <summary>
    /// Same rent pattern as RentVariableBuffer, with 2097152-byte blocks.
    /// </summary>
    internal static PooledBlock Rent2MBuffer()
    {
        PooledBlock block = null;

        block = pool2M.Dequeue();
        if (block == null)
        {
            block = BlockAllocator.AllocateStandardBytes(2097152, true);
        }
        else
        {
            block.ClearAll();
        }

        return block;
    }

    internal static void Return2MBuffer(PooledBlock block)
    {
        bool added = false;

        if (block == null)
        {
            throw new InvalidArgumentException();
        }
        if (block.blockCount != 131072)
        {
            throw new InvalidArgumentException();
        }
        pool2M.Enqueue(block, ref added);
    }
}

/// <summary>
/// Pixels are packed 32-bit values, and the filters treat the bytes at offsets 0, 1 and 2 as
/// channels. The blend paths and the mean set byte 3 to 255. Source and destination are separate
/// row-major buffers of width * height pixels.
/// </summary>
internal sealed class ImageFilters
{
    /// <summary>
    /// Forwards its arguments unchanged to MedianFilterCore.
    /// </summary>
    internal static unsafe void MedianFilter(int width, int height, uint* source, uint* destination, uint radius, bool blend)
    {
        MedianFilterCore(width, height, source, destination, radius, blend);
    }

    // Replaces each inner pixel with the median of its square neighbourhood
    private static unsafe void MedianFilterCore(int width, int height, uint* source, uint* destination, uint radius, bool blend)
    {
        // Only pixels at least radius away from every edge are written; the destination border of
        // width radius keeps what it held. An image whose width or height is at most 2 * radius
        // leaves the destination untouched.
        uint diameter = 0;
        uint index = 0;
        uint columns = 0;
        uint rows = 0;
        uint* src = null;
        uint* dst = null;
        uint* sample = null;
        uint windowSize = 0;
        uint[] samples = null;
        uint sampleCount = 0;
        uint median = 0;
        uint result = 0;
        uint original = 0;
        byte* resultBytes = null;
        byte* originalBytes = null;
        uint[] sorted = null;
        uint sortedLast = 0;
        bool inserted = false;
        uint middle = 0;

        // Null buffers, a width or height below 1, and a radius of 0 throw
        // InvalidArgumentException before any pixel is read.
        if (destination == null)
        {
            throw new InvalidArgumentException();
        }
        if (source == null)
        {
            throw new InvalidArgumentException();
        }
        if (width < 1)
        {
            throw new InvalidArgumentException();
        }
        if (height < 1)
        {
            throw new InvalidArgumentException();
        }
        if (radius < 1)
        {
            throw new InvalidArgumentException();
        }
        diameter = radius << 1;
        if (width > diameter && height > diameter)
        {
            columns = (uint) (width - diameter);
            rows = (uint) (height - diameter);
            // Starts at pixel (radius, radius); for example, width 10 and radius 1 give index 11.
            index = (uint) (radius * width) + radius;
            src = source + index;
            dst = destination + index;
            // The window holds (2r + 1)^2 samples, an odd count, so middle = windowSize / 2 is the
            // exact centre after sorting; radius 1 gives 9 samples and index 4.
            windowSize = diameter + 1;
            windowSize *= windowSize;
            // Both arrays are allocated once per call and reused for every pixel.
            samples = new uint[windowSize];
            // These byte pointers alias the two locals, so the blend step can read and rewrite
            // single channels of a packed pixel in place.
            resultBytes = (byte*) &result;
            originalBytes = (byte*) &original;
            sorted = new uint[windowSize];
            middle = windowSize >> 1;

            for (int y = 0; y < rows; y++)
            {
                for (int x = 0; x < columns; x++)
                {
                    sampleCount = 0;
                    for (int dy = -((int) radius); dy <= radius; dy++)
                    {
                        for (int dx = -((int) radius); dx <= radius; dx++)
                        {
                            // Offsets are relative to the centre pixel src; since only inner
                            // pixels are visited, dy * width + dx stays inside the image.
                            sample = src + dy * width + dx;
                            samples[sampleCount] = *sample;
                            sampleCount++;
                        }
                    }

                    // Insertion sort: each sample goes before the first sorted entry it is less
                    // than or equal to, the tail shifts right, and a sample larger than all
                    // entries is appended. Pixels are compared as whole unsigned 32-bit values,
                    // not channel by channel, so the median is one of the window's own pixels.
                    sorted[0] = samples[0];
                    sortedLast = 0;
                    for (uint k = 1; k < windowSize; k++)
                    {
                        inserted = false;
                        for (uint position = 0; position <= sortedLast; position++)
                        {
                            if (samples[k] <= sorted[position])
                            {
                                // shift counts down from sortedLast + 1 to position + 1; with
                                // position 0 the loop stops when shift reaches 0, so the unsigned
                                // counter does not wrap.
                                for (uint shift = sortedLast + 1; shift >= position + 1; shift--)
                                {
                                    sorted[shift] = sorted[shift - 1];
                                }
                                sorted[position] = samples[k];
                                sortedLast++;
                                inserted = true;
                                break;
                            }
                        }
                        if (!inserted)
                        {
                            sortedLast++;
                            sorted[sortedLast] = samples[k];
                        }
                    }

                    median = sorted[middle];
                    if (blend)
                    {
                        result = median;
                        original = *src;
                        // Blending looks up (filtered << 8 | original) / 255 per channel; for
                        // example, 255 and 255 give 65535 / 255, which is 257 and is capped at
                        // 255.
                        index = ((uint) (*resultBytes) << 8) | *originalBytes;
                        *resultBytes = ImageLookupTables.ClampTable[(int) index];
                        index = ((uint) (*(resultBytes + 1)) << 8) | *(originalBytes + 1);
                        *(resultBytes + 1) = ImageLookupTables.ClampTable[(int) index];
                        index = ((uint) (*(resultBytes + 2)) << 8) | *(originalBytes + 2);
                        *(resultBytes + 2) = ImageLookupTables.ClampTable[(int) index];
                        *(resultBytes + 3) = 255;
                        *dst = result;
                    }
                    else
                    {
                        *dst = median;
                    }
                    src++;
                    dst++;
                }
                // After a row's columns, src sits at x = width - radius, and adding 2 * radius
                // lands on x = radius of the next row. With width 10 and radius 1, offset 9 moves
                // to 11, which is x = 1 of the next row.
                src += diameter;
                dst += diameter;
            }
        }
    }

    internal static unsafe void MeanFilter(int width, int height, uint* source, uint* destination, uint radius, bool blend)
    {
        MeanFilterCore(width, height, source, destination, radius, blend);
    }

    // Replaces each inner pixel with the average of its square neighbourhood
    private static unsafe void MeanFilterCore(int width, int height, uint* source, uint* destination, uint radius, bool blend)
    {
        // Same validation, inner-pixel region and row stepping as MedianFilterCore. Each output
        // channel is the truncated mean of that channel over the (2r + 1)^2 window.
        uint diameter = 0;
        uint index = 0;
        uint columns = 0;
        uint rows = 0;
        uint* src = null;
        uint* dst = null;
        uint* sample = null;
        uint windowSize = 0;
        uint[] samples = null;
        uint sampleCount = 0;
        uint average = 0;
        uint result = 0;
        uint original = 0;
        byte* resultBytes = null;
        byte* originalBytes = null;
        uint sumBlue = 0;
        uint sumGreen = 0;
        uint sumRed = 0;
        double scale = 0;

        if (destination == null)
        {
            throw new InvalidArgumentException();
        }
        if (source == null)
        {
            throw new InvalidArgumentException();
        }
        if (width < 1)
        {
            throw new InvalidArgumentException();
        }
        if (height < 1)
        {
            throw new InvalidArgumentException();
        }
        if (radius < 1)
        {
            throw new InvalidArgumentException();
        }
        diameter = radius << 1;
        if (width > diameter && height > diameter)
        {
            columns = (uint) (width - diameter);
            rows = (uint) (height - diameter);
            index = (uint) (radius * width) + radius;
            src = source + index;
            dst = destination + index;
            windowSize = diameter + 1;
            windowSize *= windowSize;
            samples = new uint[windowSize];
            resultBytes = (byte*) &result;
            originalBytes = (byte*) &original;
            // scale is 1 / windowSize, computed once; for example, a channel sum of 905 over 9
            // samples gives 100.55, stored as 100 by the byte cast.
            scale = 1.0 / ((diameter + 1) * (diameter + 1));

            for (int y = 0; y < rows; y++)
            {
                for (int x = 0; x < columns; x++)
                {
                    sampleCount = 0;
                    for (int dy = -((int) radius); dy <= radius; dy++)
                    {
                        for (int dx = -((int) radius); dx <= radius; dx++)
                        {
                            sample = src + dy * width + dx;
                            samples[sampleCount] = *sample;
                            sampleCount++;
                        }
                    }

                    sumBlue = 0;
                    sumGreen = 0;
                    sumRed = 0;
                    // result is used as scratch: each sample is copied into it so its bytes can be
                    // read through resultBytes. After the loop, its low three bytes are
                    // overwritten with the means and its top byte with 255.
                    for (uint k = 0; k < windowSize; k++)
                    {
                        result = samples[k];
                        sumBlue += *resultBytes;
                        sumGreen += *(resultBytes + 1);
                        sumRed += *(resultBytes + 2);
                    }
                    *resultBytes = (byte) (sumBlue * scale);
                    *(resultBytes + 1) = (byte) (sumGreen * scale);
                    *(resultBytes + 2) = (byte) (sumRed * scale);
                    *(resultBytes + 3) = 255;
                    average = result;

                    if (blend)
                    {
                        result = average;
                        original = *src;
                        // Same table lookup as in the median blend; for example, filtered 10 and
                        // original 20 give index 2580, and 2580 / 255 truncates to 10.
                        index = ((uint) (*resultBytes) << 8) | *originalBytes;
                        *resultBytes = ImageLookupTables.ClampTable[(int) index];
                        index = ((uint) (*(resultBytes + 1)) << 8) | *(originalBytes + 1);
                        *(resultBytes + 1) = ImageLookupTables.ClampTable[(int) index];
                        index = ((uint) (*(resultBytes + 2)) << 8) | *(originalBytes + 2);
                        *(resultBytes + 2) = ImageLookupTables.ClampTable[(int) index];
                        *(resultBytes + 3) = 255;
                        *dst = result;
                    }
                    else
                    {
                        *dst = average;
                    }
                    src++;
                    dst++;
                }
                src += diameter;
                dst += diameter;
            }
        }
    }

    /// <summary>
    /// Every call throws InvalidStateException from UnsupportedFilterCore, whatever the arguments;
    /// no argument checks run first.
    /// </summary>
    internal static unsafe void UnsupportedFilter(int width, int height, uint* source, uint* destination, uint radius, bool blend)
    {
        UnsupportedFilterCore(width, height, source, destination, radius, blend);
    }

    private static unsafe void UnsupportedFilterCore(int width, int height, uint* source, uint* destination, uint radius, bool blend)
    {
        throw new InvalidStateException();
    }

    // Replaces each pixel with a randomly chosen pixel from its neighbourhood
    internal static unsafe void JitterFilter(int width, int height, uint* source, uint* destination, uint radius, bool blend)
    {
        // Unlike the median and mean filters, this one writes every destination pixel, including
        // the border, walking dst through all width * height pixels in row order.
        int mask = 0;
        uint index = 0;
        uint* sample = null;
        uint* dst = null;
        uint picked = 0;
        uint result = 0;
        uint original = 0;
        byte* resultBytes = null;
        byte* originalBytes = null;
        // A fresh generator is created on each call, so each call draws its own sequence.
        Random random = new Random();
        int sourceX = 0;
        int sourceY = 0;
        uint diameter = 0;
        uint span = 0;
        uint maxX = 0;
        uint maxY = 0;

        if (destination == null)
        {
            throw new InvalidArgumentException();
        }
        if (source == null)
        {
            throw new InvalidArgumentException();
        }
        if (width < 1)
        {
            throw new InvalidArgumentException();
        }
        if (height < 1)
        {
            throw new InvalidArgumentException();
        }
        if (radius < 1)
        {
            throw new InvalidArgumentException();
        }
        diameter = radius << 1;
        // span is the 2r + 1 possible choices: random.Next(0, span) returns 0 to 2r, so radius
        // minus that draw is an offset from -r to +r.
        span = diameter + 1;
        maxX = (uint) (width - 1);
        maxY = (uint) (height - 1);
        dst = destination;
        resultBytes = (byte*) &result;
        originalBytes = (byte*) &original;

        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                sourceX = (int) radius - random.Next(0, (int) span) + x;
                sourceY = (int) radius - random.Next(0, (int) span) + y;
                // Branchless clamp of sourceX to 0..width - 1: a negative value becomes 0, and a
                // value at or past width becomes maxX. With width 100 and radius 3, x = 98 and a
                // draw of 0 give 101, clamped to 99; x = 1 and a draw of 6 give -2, clamped to 0.
                mask = sourceX >> 31;
                sourceX = ~mask & sourceX;
                mask = sourceX - width >> 31;
                sourceX = (~mask & (int) maxX) | (mask & sourceX);
                // Same clamp for sourceY, against height - 1.
                mask = sourceY >> 31;
                sourceY = ~mask & sourceY;
                mask = sourceY - height >> 31;
                sourceY = (~mask & (int) maxY) | (mask & sourceY);
                sample = source + width * sourceY + sourceX;
                picked = *sample;
                if (blend)
                {
                    result = picked;
                    // This reads the pixel at (x, y).
                    original = *(source + width * y + x);
                    index = ((uint) (*resultBytes) << 8) | *originalBytes;
                    *resultBytes = ImageLookupTables.ClampTable[(int) index];
                    index = ((uint) (*(resultBytes + 1)) << 8) | *(originalBytes + 1);
                    *(resultBytes + 1) = ImageLookupTables.ClampTable[(int) index];
                    index = ((uint) (*(resultBytes + 2)) << 8) | *(originalBytes + 2);
                    *(resultBytes + 2) = ImageLookupTables.ClampTable[(int) index];
                    *(resultBytes + 3) = 255;
                    *dst = result;
                }
                else
                {
                    *dst = picked;
                }
                dst++;
            }
        }
    }

    /// <summary>
    /// Every call throws InvalidStateException, whatever the arguments.
    /// </summary>
    internal static unsafe void UnsupportedJitterFilter(int width, int height, uint* source, uint* destination, uint radius, bool blend)
    {
        throw new InvalidStateException();
    }
}
