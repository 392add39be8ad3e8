/*
 * Precomputes lookup tables for per-pixel color math once, in the static constructor, and exposes
 * them as raw pointers. It also keeps six pools of reusable buffers, each holding a single size.
 * Every table lives in one 5,717,248-byte rented block and is carved in sequence, so each table
 * starts where the previous one ends. Changing any table's length shifts all later tables, and the
 * new total must still fit the block. Rent methods reuse a pooled buffer after ClearAll, or rent a
 * fresh one when the pool is empty. Return methods pool a buffer only if its size matches that
 * pool.
 */
using System;
using System.Runtime.CompilerServices;

internal sealed class ColorLookupTables
{
    /// <summary>
    /// Each pool holds buffers of one byte size, set by its Rent method: large 2,097,152, mini 768,
    /// small 4,096, tiny 1,024, huge 16,777,216 and main MainBufferSize.
    /// </summary>
    private static LockFreeQueue3 largeBufferPool = null;

    private static LockFreeQueue3 miniBufferPool = null;

    private static LockFreeQueue3 smallBufferPool = null;

    private static LockFreeQueue3 tinyBufferPool = null;

    private static LockFreeQueue3 hugeBufferPool = null;

    private static LockFreeQueue3 mainBufferPool = null;

    /// <summary>
    /// Set to 52 in the static constructor; ReturnMainBuffer derives its expected unitCount from it
    /// as (size &gt;&gt; 4) + 1, so changing it changes which buffers that pool accepts.
    /// </summary>
    internal static int MainBufferSize = 0;

    /// <summary>
    /// The one block that every table pointer below points into; those pointers are only usable
    /// while this buffer stays rented.
    /// </summary>
    private static PooledBuffer tableBuffer = null;

    /// <summary>
    /// Each table pointer is set once by the static constructor and has no bounds checks, so
    /// callers must keep indexes within the lengths the constructor fills.
    /// </summary>
    internal unsafe static uint* SquareTable = null;

    internal unsafe static byte* SqrtByteTable = null;

    internal unsafe static uint* ScaledSqrtTable = null;

    internal unsafe static double* BlueWeightTable = null;

    internal unsafe static double* GreenWeightTable = null;

    internal unsafe static double* RedWeightTable = null;

    internal unsafe static short* CrToRedTable = null;

    internal unsafe static short* CrToGreenTable = null;

    internal unsafe static short* CbToGreenTable = null;

    internal unsafe static short* CbToBlueTable = null;

    internal unsafe static byte* CrClampTable = null;

    internal unsafe static byte* CbClampTable = null;

    internal unsafe static double* SepiaRedFromRed = null;

    internal unsafe static double* SepiaGreenFromRed = null;

    internal unsafe static double* SepiaBlueFromRed = null;

    internal unsafe static double* SepiaRedFromGreen = null;

    internal unsafe static double* SepiaGreenFromGreen = null;

    internal unsafe static double* SepiaBlueFromGreen = null;

    internal unsafe static double* SepiaRedFromBlue = null;

    internal unsafe static double* SepiaGreenFromBlue = null;

    internal unsafe static double* SepiaBlueFromBlue = null;

    internal unsafe static double* GrayLevelTable = null;

    internal unsafe static byte* GammaCurveTable = null;

    internal unsafe static byte* DarkenCurveTable = null;

    internal unsafe static byte* ContrastCurveTable = null;

    internal unsafe static double* AlphaBlendTable = null;

    internal unsafe static byte* DivideBy255Table = null;

    internal unsafe static byte* Divide11Table = null;

    internal unsafe static byte* Divide10Table = null;

    internal unsafe static byte* Divide9Table = null;

    internal unsafe static byte* Divide8Table = null;

    internal unsafe static byte* Divide7Table = null;

    internal unsafe static byte* Divide6Table = null;

    internal unsafe static byte* Divide5Table = null;

    internal unsafe static byte* Divide4Table = null;

    internal unsafe static byte* Divide3Table = null;

    internal unsafe static byte* Divide2Table = null;

    unsafe static ColorLookupTables()
	{
		largeBufferPool = null;
		miniBufferPool = null;
		smallBufferPool = null;
		tinyBufferPool = null;
		hugeBufferPool = null;
		mainBufferPool = null;
		MainBufferSize = 0;
		tableBuffer = null;
		SquareTable = null;
		SqrtByteTable = null;
		ScaledSqrtTable = null;
		BlueWeightTable = null;
		GreenWeightTable = null;
		RedWeightTable = null;
		CrToRedTable = null;
		CrToGreenTable = null;
		CbToGreenTable = null;
		CbToBlueTable = null;
		CrClampTable = null;
		CbClampTable = null;
		SepiaRedFromRed = null;
		SepiaGreenFromRed = null;
		SepiaBlueFromRed = null;
		SepiaRedFromGreen = null;
		SepiaGreenFromGreen = null;
		SepiaBlueFromGreen = null;
		SepiaRedFromBlue = null;
		SepiaGreenFromBlue = null;
		SepiaBlueFromBlue = null;
		GrayLevelTable = null;
		GammaCurveTable = null;
		DarkenCurveTable = null;
		ContrastCurveTable = null;
		AlphaBlendTable = null;
		DivideBy255Table = null;
		Divide11Table = null;
		Divide10Table = null;
		Divide9Table = null;
		Divide8Table = null;
		Divide7Table = null;
		Divide6Table = null;
		Divide5Table = null;
		Divide4Table = null;
		Divide3Table = null;
		Divide2Table = null;
		uint rounded = 0u;
		int mask = 0;
		byte* cursor = null;
		double value = 0;
		int level = 0;
		byte* lastGammaRow = null;
		byte* lastDarkenRow = null;
		int step = 0;
		double* blendCursor = null;
		ColorLookupTables.largeBufferPool = new LockFreeQueue3();
		ColorLookupTables.smallBufferPool = new LockFreeQueue3();
		ColorLookupTables.tinyBufferPool = new LockFreeQueue3();
		ColorLookupTables.hugeBufferPool = new LockFreeQueue3();
		ColorLookupTables.mainBufferPool = new LockFreeQueue3();
		ColorLookupTables.miniBufferPool = new LockFreeQueue3();
		ColorLookupTables.MainBufferSize = 52;
		ColorLookupTables.tableBuffer = MemoryPool.RentBytes(5717248, true);
		// If the block can't be rented, the type initializer throws, and the runtime then fails
		// every later use of this class with a TypeInitializationException.
		if (ColorLookupTables.tableBuffer == null)
		{
			throw new InvalidStateFault();
		}
		// The thirteen double tables come first, 256 entries each (3,328 doubles), indexed by a
		// channel value from 0 to 255.
		ColorLookupTables.GrayLevelTable = (double*)ColorLookupTables.tableBuffer.dataPointer;
		ColorLookupTables.BlueWeightTable = ColorLookupTables.GrayLevelTable + 256;
		ColorLookupTables.GreenWeightTable = ColorLookupTables.BlueWeightTable + 256;
		ColorLookupTables.RedWeightTable = ColorLookupTables.GreenWeightTable + 256;
		ColorLookupTables.SepiaRedFromRed = ColorLookupTables.RedWeightTable + 256;
		ColorLookupTables.SepiaGreenFromRed = ColorLookupTables.SepiaRedFromRed + 256;
		ColorLookupTables.SepiaBlueFromRed = ColorLookupTables.SepiaGreenFromRed + 256;
		ColorLookupTables.SepiaRedFromGreen = ColorLookupTables.SepiaBlueFromRed + 256;
		ColorLookupTables.SepiaGreenFromGreen = ColorLookupTables.SepiaRedFromGreen + 256;
		ColorLookupTables.SepiaBlueFromGreen = ColorLookupTables.SepiaGreenFromGreen + 256;
		ColorLookupTables.SepiaRedFromBlue = ColorLookupTables.SepiaBlueFromGreen + 256;
		ColorLookupTables.SepiaGreenFromBlue = ColorLookupTables.SepiaRedFromBlue + 256;
		ColorLookupTables.SepiaBlueFromBlue = ColorLookupTables.SepiaGreenFromBlue + 256;
		for (int index = 0; index < 256; index++)
		{
			value = (double)index;
			// Example: 255 gives (255 + 0.5) / 3 = 85.17.
			ColorLookupTables.GrayLevelTable[index] = (value + 0.5) / 3;
			// Rec. 601 luma weights: adding the blue, green and red entries gives weighted
			// brightness, e.g. white gives 29.07 + 149.69 + 76.25 = 255.
			ColorLookupTables.BlueWeightTable[index] = 0.114 * value;
			ColorLookupTables.GreenWeightTable[index] = 0.587 * value;
			ColorLookupTables.RedWeightTable[index] = 0.299 * value;
			// The sepia matrix is split by source channel: an output channel is the sum of its
			// three From tables, e.g. red for white is 100.2 + 196.1 + 48.2 = 344.5, above 255.
			ColorLookupTables.SepiaRedFromRed[index] = 0.393 * value;
			ColorLookupTables.SepiaGreenFromRed[index] = 0.349 * value;
			ColorLookupTables.SepiaBlueFromRed[index] = 0.272 * value;
			ColorLookupTables.SepiaRedFromGreen[index] = 0.769 * value;
			ColorLookupTables.SepiaGreenFromGreen[index] = 0.686 * value;
			ColorLookupTables.SepiaBlueFromGreen[index] = 0.534 * value;
			ColorLookupTables.SepiaRedFromBlue[index] = 0.189 * value;
			ColorLookupTables.SepiaGreenFromBlue[index] = 0.168 * value;
			ColorLookupTables.SepiaBlueFromBlue[index] = 0.131 * value;
		}
		// 1,025 rows of 256 doubles, where entry row * 256 + k holds k * (1024 - row) / 1024. Row
		// 0 keeps k and row 1024 gives 0, e.g. row 512 maps 200 to 100.
		ColorLookupTables.AlphaBlendTable = ColorLookupTables.SepiaBlueFromBlue + 256;
		blendCursor = ColorLookupTables.AlphaBlendTable;
		for (int i = 0; i < 256; i++)
		{
			blendCursor[0] = i;
			++blendCursor;
		}
		// The cursor runs on from the identity row, so rows 1 to 1023 must be written in this
		// order, right after it.
		for (int j = 1; j < 1024; j++)
		{
			value = (double)(1024 - j) / 1024;
			for (int k = 0; k < 256; k++)
			{
				blendCursor[0] = k * value;
				++blendCursor;
			}
		}
		// Row 1024 is all zero, which is the same formula taken at j = 1024.
		for (int l = 0; l < 256; l++)
		{
			blendCursor[0] = 0;
			++blendCursor;
		}
		// Skips the 262,400 doubles of the blend table. Entry m holds m / 255 truncated, for m
		// from 0 to 65535, capped at 255. For example, 510 gives 2 and 509 gives 1.
		ColorLookupTables.DivideBy255Table = (byte*)(ColorLookupTables.AlphaBlendTable + 262400);
		cursor = ColorLookupTables.DivideBy255Table;
		cursor[0] = 0;
		++cursor;
		for (int m = 1; m < 65536; m++)
		{
			cursor[0] = (byte)Math.Min(m / 255, 255);
			++cursor;
		}
		// 8,192 uints holding n * n; the largest, 8191 squared = 67,092,481, fits in a uint.
		ColorLookupTables.SquareTable = (uint*)(ColorLookupTables.DivideBy255Table + 65536);
		for (int n = 1; n < 8192; n++)
		{
			ColorLookupTables.SquareTable[n] = (uint)(n * n);
		}
		// 65,536 uints holding the rounded square root of o with 20 fraction bits, e.g. o = 4
		// gives 2 * 1,048,576 = 2,097,152.
		ColorLookupTables.ScaledSqrtTable = ColorLookupTables.SquareTable + 8192;
		for (int o = 1; o < 65536; o++)
		{
			rounded = (uint)(0.5 + Math.Sqrt((double)o) * 1048576);
			// Branchless cap: mask is -1 while rounded is below 268,435,456 (256 at this scale),
			// which keeps rounded, and 0 otherwise, which selects the cap.
			mask = (int)rounded - 268435456 >> 31;
			rounded = (uint)(~mask & 268435456) | (uint)mask & rounded;
			ColorLookupTables.ScaledSqrtTable[o] = rounded;
		}
		// Four 256-entry short tables, where index p holds a JFIF YCbCr-to-RGB coefficient times
		// (p - 128), truncated toward zero. For example, CrToRedTable[255] = 178 and
		// CrToRedTable[0] = -179.
		ColorLookupTables.CrToRedTable = (short*)(ColorLookupTables.ScaledSqrtTable + 65536);
		ColorLookupTables.CrToGreenTable = ColorLookupTables.CrToRedTable + 256;
		ColorLookupTables.CbToGreenTable = ColorLookupTables.CrToGreenTable + 256;
		ColorLookupTables.CbToBlueTable = ColorLookupTables.CbToGreenTable + 256;
		// Two 512-byte tables indexed by a difference d plus 255, for d from -255 to 256. Each
		// holds 0.713 * d + 128 (Cr) or 0.564 * d + 128 (Cb), clamped to 0-255; d = 0 gives 128.
		ColorLookupTables.CrClampTable = (byte*)(ColorLookupTables.CbToBlueTable + 256);
		ColorLookupTables.CbClampTable = ColorLookupTables.CrClampTable + 512;
		for (int p = 0; p < 256; p++)
		{
			value = (double)(p - 128);
			ColorLookupTables.CrToRedTable[p] = (short)(1.402 * value);
			ColorLookupTables.CrToGreenTable[p] = (short)(-0.71414 * value);
			ColorLookupTables.CbToGreenTable[p] = (short)(-0.34414 * value);
			ColorLookupTables.CbToBlueTable[p] = (short)(1.772 * value);
		}
		for (int q = 0; q < 512; q++)
		{
			value = (double)(q - 255);
			level = (int)(0.713 * value + 128);
			// Branchless clamp: level >> 31 is -1 only for a negative level, so this zeroes
			// negatives. Then mask is -1 only above 255, since subtraction binds before the shift,
			// which selects 255. For example, -53 becomes 0, 310 becomes 255 and 100 stays 100.
			level = ~(level >> 31) & level;
			mask = 255 - level >> 31;
			ColorLookupTables.CrClampTable[q] = (byte)(~mask & level | mask & 255);
			level = (int)(0.564 * value + 128);
			level = ~(level >> 31) & level;
			mask = 255 - level >> 31;
			ColorLookupTables.CbClampTable[q] = (byte)(~mask & level | mask & 255);
		}
		// 65,536 bytes holding the rounded square root of r, capped at 255. For example, r = 10
		// gives 3, and r = 65,535 rounds to 256 and is capped to 255.
		ColorLookupTables.SqrtByteTable = ColorLookupTables.CbClampTable + 512;
		for (int r = 1; r < 65536; r++)
		{
			rounded = (uint)(0.5 + Math.Sqrt((double)r));
			mask = (int)rounded - 255 >> 31;
			rounded = (uint)(~mask & 255) | (uint)mask & rounded;
			ColorLookupTables.SqrtByteTable[r] = (byte)rounded;
		}
		// 4,096 rows of 256 bytes, where row c maps an input byte to an output byte. Row 0 is
		// identity, rows 1 to 4086 use 255 * MathHelper.Power(input / 255, 1 + c * 0.0005), rows
		// 4087 to 4094 fade the last of those rows toward zero, and row 4095 is all zero.
		ColorLookupTables.GammaCurveTable = ColorLookupTables.SqrtByteTable + 65536;
		// Row 4095 starts at 4095 * 256 = 1,048,320. It is filled first, and the loops below stop
		// at row 4094, so it stays zero.
		cursor = ColorLookupTables.GammaCurveTable + 1048320;
		for (int s = 0; s < 256; s++)
		{
			cursor[0] = 0;
			++cursor;
		}
		cursor = ColorLookupTables.GammaCurveTable;
		for (int t = 0; t < 256; t++)
		{
			cursor[0] = (byte)t;
			++cursor;
		}
		// The exponent grows from 1.0005 at row 1 to about 3.043 at row 4086; results go through
		// the same clamp as above.
		for (int curve = 1; curve < 4087; curve++)
		{
			for (int input = 0; input < 256; input++)
			{
				value = 255 * MathHelper.Power((double)((double)input / 255), 1 + (double)curve * 0.0005);
				level = (int)value;
				level = ~(level >> 31) & level;
				mask = 255 - level >> 31;
				cursor[0] = (byte)(~mask & level | mask & 255);
				++cursor;
			}
		}
		lastGammaRow = cursor - 256;
		for (int curve = 4087; curve < 4095; curve++)
		{
			// step equals curve - 4086, so rows 4087 to 4094 take steps 1 to 8 and keep (9 - step)
			// / 9 of the last power row. For example, 90 becomes 80 at step 1 and 10 at step 8.
			step = 8 - (4095 - curve) + 1;
			for (int input = 0; input < 256; input++)
			{
				value = (double)lastGammaRow[input] - (double)lastGammaRow[input] / 9 * step;
				level = (int)value;
				level = ~(level >> 31) & level;
				mask = 255 - level >> 31;
				cursor[0] = (byte)(~mask & level | mask & 255);
				++cursor;
			}
		}
		// Same 4,096-row layout as GammaCurveTable. Rows 1 to 4086 pass exponent 1 - c / 2560
		// (0.9996 at row 1, about -0.596 at row 4086), rows 4087 to 4094 fade toward 255, and row
		// 4095 is all 255.
		ColorLookupTables.DarkenCurveTable = ColorLookupTables.GammaCurveTable + 1048576;
		cursor = ColorLookupTables.DarkenCurveTable + 1048320;
		for (int index = 0; index < 256; index++)
		{
			cursor[0] = 255;
			++cursor;
		}
		cursor = ColorLookupTables.DarkenCurveTable;
		for (int index = 0; index < 256; index++)
		{
			cursor[0] = (byte)index;
			++cursor;
		}
		for (int curve = 1; curve < 4087; curve++)
		{
			for (int input = 0; input < 256; input++)
			{
				value = 255 * MathHelper.Power((double)((double)input / 255), 1 - (double)((double)curve / 10 * 0.00390625));
				level = (int)value;
				level = ~(level >> 31) & level;
				mask = 255 - level >> 31;
				cursor[0] = (byte)(~mask & level | mask & 255);
				++cursor;
			}
		}
		lastDarkenRow = cursor - 256;
		for (int curve = 4087; curve < 4095; curve++)
		{
			step = 8 - (4095 - curve) + 1;
			for (int input = 0; input < 256; input++)
			{
				// Adds step ninths of the gap up to 255, e.g. 120 becomes 135 at step 1 and 240 at
				// step 8. The value never drops below the row entry, so only the upper clamp is
				// applied.
				value = (double)lastDarkenRow[input] + (double)(255 - lastDarkenRow[input]) / 9 * step;
				level = (int)value;
				mask = 255 - level >> 31;
				cursor[0] = (byte)(~mask & level | mask & 255);
				++cursor;
			}
		}
		// 4,096 rows of 256 bytes, where row c maps input to 128 + c * 0.005 * (input - 128),
		// clamped. For example, row 400 maps 100 to 72 and 200 to 255, and rows below 200 pull
		// values toward 128.
		ColorLookupTables.ContrastCurveTable = ColorLookupTables.DarkenCurveTable + 1048576;
		cursor = ColorLookupTables.ContrastCurveTable;
		for (int index = 0; index < 256; index++)
		{
			cursor[0] = (byte)index;
			++cursor;
		}
		for (int curve = 1; curve < 4096; curve++)
		{
			for (int input = 0; input < 256; input++)
			{
				value = 128 + (double)curve * (double)0.005 * (double)(input - 128);
				level = (int)value;
				level = ~(level >> 31) & level;
				mask = 255 - level >> 31;
				cursor[0] = (byte)(~mask & level | mask & 255);
				++cursor;
			}
		}
		// Ten division tables follow, and DivideN holds N * 256 bytes, enough to index any sum of
		// N byte values. Entry i is Math.Round(i / N + 0.5), e.g. Divide3Table[7] = Round(2.83) =
		// 3.
		ColorLookupTables.Divide11Table = ColorLookupTables.ContrastCurveTable + 1048576;
		ColorLookupTables.Divide11Table[0] = 0;
		for (int index = 1; index < 2804; index++)
		{
			ColorLookupTables.Divide11Table[index] = (byte)Math.Round((double)index / 11 + 0.5);
		}
		// Indexes from N * 255 - 1 to the end of each table are forced to 255, here 2,804 to
		// 2,815.
		for (int index = 2804; index < 2816; index++)
		{
			ColorLookupTables.Divide11Table[index] = 255;
		}
		ColorLookupTables.Divide10Table = ColorLookupTables.Divide11Table + 2816;
		ColorLookupTables.Divide10Table[0] = 0;
		for (int index = 1; index < 2549; index++)
		{
			ColorLookupTables.Divide10Table[index] = (byte)Math.Round((double)index / 10 + 0.5);
		}
		for (int index = 2549; index < 2560; index++)
		{
			ColorLookupTables.Divide10Table[index] = 255;
		}
		ColorLookupTables.Divide9Table = ColorLookupTables.Divide10Table + 2560;
		ColorLookupTables.Divide9Table[0] = 0;
		for (int index = 1; index < 2294; index++)
		{
			ColorLookupTables.Divide9Table[index] = (byte)Math.Round((double)index / 9 + 0.5);
		}
		for (int index = 2294; index < 2304; index++)
		{
			ColorLookupTables.Divide9Table[index] = 255;
		}
		ColorLookupTables.Divide8Table = ColorLookupTables.Divide9Table + 2304;
		ColorLookupTables.Divide8Table[0] = 0;
		for (int index = 1; index < 2039; index++)
		{
			ColorLookupTables.Divide8Table[index] = (byte)Math.Round((double)index / 8 + 0.5);
		}
		for (int index = 2039; index < 2048; index++)
		{
			ColorLookupTables.Divide8Table[index] = 255;
		}
		ColorLookupTables.Divide7Table = ColorLookupTables.Divide8Table + 2048;
		ColorLookupTables.Divide7Table[0] = 0;
		for (int index = 1; index < 1784; index++)
		{
			ColorLookupTables.Divide7Table[index] = (byte)Math.Round((double)index / 7 + 0.5);
		}
		for (int index = 1784; index < 1792; index++)
		{
			ColorLookupTables.Divide7Table[index] = 255;
		}
		ColorLookupTables.Divide6Table = ColorLookupTables.Divide7Table + 1792;
		ColorLookupTables.Divide6Table[0] = 0;
		for (int index = 1; index < 1529; index++)
		{
			ColorLookupTables.Divide6Table[index] = (byte)Math.Round((double)index / 6 + 0.5);
		}
		for (int index = 1529; index < 1536; index++)
		{
			ColorLookupTables.Divide6Table[index] = 255;
		}
		ColorLookupTables.Divide5Table = ColorLookupTables.Divide6Table + 1536;
		ColorLookupTables.Divide5Table[0] = 0;
		for (int index = 1; index < 1274; index++)
		{
			ColorLookupTables.Divide5Table[index] = (byte)Math.Round((double)index / 5 + 0.5);
		}
		for (int index = 1274; index < 1280; index++)
		{
			ColorLookupTables.Divide5Table[index] = 255;
		}
		ColorLookupTables.Divide4Table = ColorLookupTables.Divide5Table + 1280;
		ColorLookupTables.Divide4Table[0] = 0;
		for (int index = 1; index < 1019; index++)
		{
			ColorLookupTables.Divide4Table[index] = (byte)Math.Round((double)index / 4 + 0.5);
		}
		for (int index = 1019; index < 1024; index++)
		{
			ColorLookupTables.Divide4Table[index] = 255;
		}
		ColorLookupTables.Divide3Table = ColorLookupTables.Divide4Table + 1024;
		ColorLookupTables.Divide3Table[0] = 0;
		for (int index = 1; index < 764; index++)
		{
			ColorLookupTables.Divide3Table[index] = (byte)Math.Round((double)index / 3 + 0.5);
		}
		for (int index = 764; index < 768; index++)
		{
			ColorLookupTables.Divide3Table[index] = 255;
		}
		ColorLookupTables.Divide2Table = ColorLookupTables.Divide3Table + 768;
		ColorLookupTables.Divide2Table[0] = 0;
		for (int index = 1; index < 509; index++)
		{
			ColorLookupTables.Divide2Table[index] = (byte)Math.Round((double)index / 2 + 0.5);
		}
		for (int index = 509; index < 512; index++)
		{
			ColorLookupTables.Divide2Table[index] = 255;
		}
	}
    /// <summary>
    /// An empty pool falls back to a fresh MemoryPool rent, so this returns null only if that rent
    /// does.
    /// </summary>
    internal static PooledBuffer RentMainBuffer()
    {
        PooledBuffer buffer = null;
        buffer = ColorLookupTables.mainBufferPool.Dequeue();
        if (buffer == null)
        {
            buffer = MemoryPool.RentBytes(ColorLookupTables.MainBufferSize, true);
        }
        else
        {
            buffer.ClearAll();
        }
        return buffer;
    }
    /// <summary>
    /// Only buffers with unitCount (52 &gt;&gt; 4) + 1 = 4 are pooled. Null or any other size
    /// throws NullArgumentFault, so a buffer from another pool can't enter this one.
    /// </summary>
    internal static void ReturnMainBuffer(PooledBuffer buffer)
    {
        bool flag = false;
        if (buffer == null)
        {
            throw new NullArgumentFault();
        }
        if (buffer.unitCount != (ColorLookupTables.MainBufferSize >> 4) + 1)
        {
            throw new NullArgumentFault();
        }
        ColorLookupTables.mainBufferPool.Enqueue(buffer, ref flag);
    }
    /// <summary>
    /// Same reuse-or-rent pattern as RentMainBuffer, at 16,777,216 bytes.
    /// </summary>
    internal static PooledBuffer RentHugeBuffer()
    {
        PooledBuffer buffer = null;
        buffer = ColorLookupTables.hugeBufferPool.Dequeue();
        if (buffer == null)
        {
            buffer = MemoryPool.RentBytes(16777216, true);
        }
        else
        {
            buffer.ClearAll();
        }
        return buffer;
    }
    /// <summary>
    /// Accepts only unitCount 1,048,576, which is 16,777,216 / 16.
    /// </summary>
    internal static void ReturnHugeBuffer(PooledBuffer buffer)
    {
        bool flag = false;
        if (buffer == null)
        {
            throw new NullArgumentFault();
        }
        if (buffer.unitCount != 1048576)
        {
            throw new NullArgumentFault();
        }
        ColorLookupTables.hugeBufferPool.Enqueue(buffer, ref flag);
    }
    /// <summary>
    /// Same reuse-or-rent pattern, at 4,096 bytes.
    /// </summary>
    internal static PooledBuffer RentSmallBuffer()
    {
        PooledBuffer buffer = null;
        buffer = ColorLookupTables.smallBufferPool.Dequeue();
        if (buffer == null)
        {
            buffer = MemoryPool.RentBytes(4096, true);
        }
        else
        {
            buffer.ClearAll();
        }
        return buffer;
    }
    /// <summary>
    /// Accepts only unitCount 256, which is 4,096 / 16.
    /// </summary>
    internal static void ReturnSmallBuffer(PooledBuffer buffer)
    {
        bool flag = false;
        if (buffer == null)
        {
            throw new NullArgumentFault();
        }
        if (buffer.unitCount != 256)
        {
            throw new NullArgumentFault();
        }
        ColorLookupTables.smallBufferPool.Enqueue(buffer, ref flag);
    }
    /// <summary>
    /// Same reuse-or-rent pattern, at 1,024 bytes.
    /// </summary>
    internal static PooledBuffer RentTinyBuffer()
    {
        PooledBuffer buffer = null;
        buffer = ColorLookupTables.tinyBufferPool.Dequeue();
        if (buffer == null)
        {
            buffer = MemoryPool.RentBytes(1024, true);
        }
        else
        {
            buffer.ClearAll();
        }
        return buffer;
    }
    /// <summary>
    /// Unlike the other Return methods, this checks byteLength, which must be exactly 1,024.
    /// </summary>
    internal static void ReturnTinyBuffer(PooledBuffer buffer)
    {
        bool flag = false;
        if (buffer == null)
        {
            throw new NullArgumentFault();
        }
        if (buffer.byteLength != 1024)
        {
            throw new NullArgumentFault();
        }
        ColorLookupTables.tinyBufferPool.Enqueue(buffer, ref flag);
    }
    /// <summary>
    /// Same reuse-or-rent pattern, at 768 bytes.
    /// </summary>
    internal static PooledBuffer RentMiniBuffer()
    {
        PooledBuffer buffer = null;
        buffer = ColorLookupTables.miniBufferPool.Dequeue();
        if (buffer == null)
        {
            buffer = MemoryPool.RentBytes(768, true);
        }
        else
        {
            buffer.ClearAll();
        }
        return buffer;
    }
    /// <summary>
    /// Accepts only unitCount 48, which is 768 / 16.
    /// </summary>
    internal static void ReturnMiniBuffer(PooledBuffer buffer)
    {
        bool flag = false;
        if (buffer == null)
        {
            throw new NullArgumentFault();
        }
        if (buffer.unitCount != 48)
        {
            throw new NullArgumentFault();
        }
        ColorLookupTables.miniBufferPool.Enqueue(buffer, ref flag);
    }
    /// <summary>
    /// Same reuse-or-rent pattern, at 2,097,152 bytes.
    /// </summary>
    internal static PooledBuffer RentLargeBuffer()
    {
        PooledBuffer buffer = null;
        buffer = ColorLookupTables.largeBufferPool.Dequeue();
        if (buffer == null)
        {
            buffer = MemoryPool.RentBytes(2097152, true);
        }
        else
        {
            buffer.ClearAll();
        }
        return buffer;
    }
    /// <summary>
    /// Accepts only unitCount 131,072, which is 2,097,152 / 16.
    /// </summary>
    internal static void ReturnLargeBuffer(PooledBuffer buffer)
    {
        bool flag = false;
        if (buffer == null)
        {
            throw new NullArgumentFault();
        }
        if (buffer.unitCount != 131072)
        {
            throw new NullArgumentFault();
        }
        ColorLookupTables.largeBufferPool.Enqueue(buffer, ref flag);
    }
}
