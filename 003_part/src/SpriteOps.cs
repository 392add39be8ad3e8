/// <summary>
/// Remaps the channels of a packed buffer of 32-bit pixels in place through 256-byte curve rows
/// taken from ImageLookupTables. Four internal entry points (fixed shade, fixed highlight, ranged,
/// blended) accept mode 0 to 2. Modes 0 and 1 run an RGB worker that maps bytes 0, 1 and 2 of each
/// pixel with the blue, green and red curves. Mode 2 runs a grayscale worker that maps byte 0 with
/// the blue arguments and copies the result into bytes 1 and 2. Each worker validates its
/// arguments, returns early when its levels mean no change, and writes 0xFF into byte 3.
/// </summary>
sealed class SpriteOps
{
	/// <summary>
	/// Highest shade or highlight row index. Row n starts at byte n &lt;&lt; 8 of its table, so
	/// levels 0 to 4095 address rows that reach up to byte 4095 * 256 + 255 = 1048575.
	/// </summary>
	public	const int UTableMax = 4095;
	/// <summary>
	/// Same 4095 bound as UTableMax. The RGB workers use it for the green and blue levels, and the
	/// ranged workers use it as the neutral midpoint.
	/// </summary>
	public	const int VTableMax = 4095;
	/// <summary>
	/// Top of the ranged scale, twice VTableMax. Levels 0 to 4094 select shade rows 4095 down to 1,
	/// 4095 is the midpoint, and 4096 to 8190 select highlight rows 1 to 4095.
	/// </summary>
	public	const int RangedTableMax = 8190;

	/// <summary>
	/// Modes 0 and 1 both run the RGB shade worker with all three levels. Mode 2 runs the grayscale
	/// worker with only blueLevel, so redLevel and greenLevel are ignored there. A mode outside 0
	/// to 2 throws InvalidArgumentException before the switch.
	/// </summary>
	internal static unsafe void ApplyFixedU(int mode, int width, int height, uint *pixels, int redLevel, int greenLevel, int blueLevel)
	{
		if (mode < 0 || mode > 2)
			throw new InvalidArgumentException();
		
		int selectedMode = mode;
		switch (selectedMode)
		{
			case 0:
				ApplyShadeRgb(
					width, 
					height, 
					pixels, 
					redLevel, 
					greenLevel,
					blueLevel);
				break;
			case 1:
				ApplyShadeRgb(
					width, 
					height, 
					pixels, 
					redLevel, 
					greenLevel,
					blueLevel);
				break;
			case 2:
				// The grayscale path takes its single level from the blue argument.
				ApplyShadeGray(
					width, 
					height, 
					pixels, 
					blueLevel);
				break;				
			default: // means unknown value
				throw new InvalidStateException();
		}	
	}

	/*Apply shade curves to RGB pixels */
	private static unsafe void ApplyShadeRgb(int width, int height, uint *pixels, int redLevel, int greenLevel, int blueLevel)
	{
		// pixel holds a copy of the current pixel and channels points at its four bytes. cursor
		// walks the caller's buffer, and each table pointer selects one 256-byte curve row per
		// channel.
		uint pixel =0;
		byte *channels = null;
		uint *cursor = null;
		int count = 0;
		byte *redTable = null;
		byte *greenTable = null;
		byte *blueTable = null;

		// All arguments are checked before any pixel is touched, so a rejected call leaves the
		// buffer unchanged.
		if ((nuint) pixels == 0)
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
		// Each level is a row index in 0 to 4095 and is not scaled. A level of 10 reads row 10,
		// which starts at byte 2560.
		if (redLevel < 0 || redLevel > SpriteOps.UTableMax) 
		{
			throw new InvalidArgumentException();
		}
		if (greenLevel < 0 || greenLevel > SpriteOps.VTableMax) 
		{
			throw new InvalidArgumentException();
		}
		if (blueLevel < 0 || blueLevel > SpriteOps.VTableMax) 
		{
			throw new InvalidArgumentException();
		}

		// Only the case where all three levels are zero counts as no change. If just some levels
		// are zero, row 0 is still applied to those channels.
		if (redLevel == 0 && greenLevel == 0 && blueLevel == 0) 
		{
			return;
		}
		// Pixels are one packed run of width times height uints with no row padding. For example,
		// a 3 by 2 image is 6 uints, or 24 bytes.
		count = width * height;
		// channels aliases the local copy, so bytes are edited in pixel and the whole uint is
		// written back once. On a little-endian machine byte 0 is the least significant, so a
		// value 0xAARRGGBB holds B, G, R, A in bytes 0 to 3.
		channels = (byte *)(&pixel);
		// The row offset is the level times 256, so redLevel 3 gives offset 768.
		redTable = ImageLookupTables.ShadeCurveTable + (redLevel<<8);
		greenTable = ImageLookupTables.ShadeCurveTable + (greenLevel<<8);
		blueTable = ImageLookupTables.ShadeCurveTable + (blueLevel<<8);

		// For each pixel the loop maps byte 0 through blueTable, byte 1 through greenTable and
		// byte 2 through redTable, each indexed by its own old value. It then forces byte 3 to
		// 0xFF, whatever the input alpha was.
		cursor = pixels;
		for (int i = 0; i < count; i++)
		{
			pixel = *cursor;
			*channels = blueTable[*channels];
			*((byte *)channels + 1) = greenTable[*((byte *)(channels + 1))];
			*((byte *)channels + 2) = redTable[*((byte *)(channels + 2))];

			*((sbyte *)channels + 3) = unchecked((sbyte)(int)(0xFF));
			*cursor = pixel;
			// Advances by sizeof(uint), 4 bytes, which is one pixel.
			cursor = (uint *)((nint)cursor + sizeof(uint));
		}
	}
	
	/*Apply shade curve to grayscale pixels */
	private static unsafe void ApplyShadeGray(int width, int height, uint *pixels, int level)
	{
		uint pixel = 0;
		byte *channels = null;
		uint *cursor = null;
		int count = 0;
		byte *table = null;

		if ((nuint) pixels == 0)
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
		if (level < 0 || level > SpriteOps.UTableMax) 
		{
			throw new InvalidArgumentException();
		}

		// For grayscale, level 0 means no change and returns at once.
		if (level == 0) {
			return;
		}
		count = width * height;
		channels = (byte *)(&pixel);
		// For example, level 7 gives offset 1792 into ShadeCurveTable.
		table = (ImageLookupTables.ShadeCurveTable + (level << 8));
		cursor = pixels;
		// Only byte 0 is read and mapped. Its result is copied into bytes 1 and 2, so the three
		// color bytes end up equal and their old values are discarded.
		for (int i = 0; i < count; i++)
		{
			pixel = *cursor;
			*channels = table[(nint)(*channels)];
			
			*((byte *)channels+ 1) = *channels;
			*((byte *)channels + 2) = *channels;
			*((sbyte *)channels +3) = unchecked((sbyte)(int)(0xFF));
			
			*cursor = pixel;
			cursor = (uint *)((nint)cursor + sizeof(uint));
		}
	}

	/// <summary>
	/// Same dispatch as ApplyFixedU but into the highlight workers. Modes 0 and 1 use all three
	/// levels, and mode 2 uses only blueLevel.
	/// </summary>
	internal static unsafe void ApplyFixedV(int mode, int width, int height, uint *pixels, int redLevel, int greenLevel, int blueLevel)
	{
		if (mode < 0 || mode > 2)
			throw new InvalidArgumentException();
		
		int selectedMode = mode;
		switch (selectedMode)
		{
			case 0:
				ApplyHighlightRgb(
					width, 
					height, 
					pixels, 
					redLevel, 
					greenLevel, 
					blueLevel);
				break;
			case 1:
				ApplyHighlightRgb(
					width, 
					height, 
					pixels, 
					redLevel, 
					greenLevel, 
					blueLevel);
				break;
			case 2:
				ApplyHighlightGray(
					width, 
					height, 
					pixels, 
					blueLevel);
				break;				
			default: // means unknown value
				throw new InvalidStateException();
		}		
	}

	/*Apply highlight curves to RGB pixels */
	private static unsafe void ApplyHighlightRgb(int width, int height, uint *pixels, int redLevel, int greenLevel, int blueLevel)
	{
		// Mirrors ApplyShadeRgb step for step, except that the rows come from HighlightCurveTable
		// instead of ShadeCurveTable.
		uint pixel = 0;
		byte *channels = null;
		uint *cursor = null;
		int count = 0;
		byte *redTable = null;
		byte *greenTable = null;
		byte *blueTable = null;

		if ((nuint) pixels == 0)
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
		if (redLevel < 0 || redLevel > SpriteOps.UTableMax) 
		{
			throw new InvalidArgumentException();
		}
		if (greenLevel < 0 || greenLevel > SpriteOps.VTableMax) 
		{
			throw new InvalidArgumentException();
		}
		if (blueLevel < 0 || blueLevel > SpriteOps.VTableMax) 
		{
			throw new InvalidArgumentException();
		}

		// As in the shade path, only all-zero levels return without change.
		if (redLevel == 0 && greenLevel == 0 && blueLevel == 0) 
		{
			return;
		}
		count = width * height;
		channels = (byte *)(&pixel);
		redTable = (ImageLookupTables.HighlightCurveTable + (redLevel << 8));
		greenTable = ImageLookupTables.HighlightCurveTable + (greenLevel << 8);
		blueTable = ImageLookupTables.HighlightCurveTable + (blueLevel << 8);

		cursor = pixels;
		for (int i = 0; i < count; i++)
		{
			pixel = *cursor;
			*channels = blueTable[(nint)(*channels)];
			*((byte *)channels + 1) = greenTable[*((byte *)(channels + 1))];
			*((byte *)channels+ 2) = redTable[*((byte *)(channels + 2))];

			*((sbyte *)channels +3) = unchecked((sbyte)(int)(0xFF));
			*cursor = pixel;
			cursor = (uint *)((nint)cursor + sizeof(uint));
		}
	}
	
	/*Apply highlight curve to grayscale pixels */
	private static unsafe void ApplyHighlightGray(int width, int height, uint *pixels, int level)
	{
		// Mirrors ApplyShadeGray, reading its row from HighlightCurveTable.
		uint pixel = 0;
		byte *channels = null;
		uint *cursor = null;
		int count = 0;
		byte *table = null;

		if ((nuint) pixels == 0)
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
		if (level < 0 || level > SpriteOps.UTableMax) 
		{
			throw new InvalidArgumentException();
		}

		if (level == 0) 
		{
			return;
		}
		count = width * height;
		channels = (byte *)(&pixel);
		table = (ImageLookupTables.HighlightCurveTable + (level << 8));
		cursor = pixels;
		for (int i = 0; i < count; i++)
		{
			pixel = *cursor;
			*channels = table[*channels];

			*((byte *)channels+ 1) = *channels;
			*((byte *)channels + 2) = *channels;
			*((sbyte *)channels +3) = unchecked((sbyte)(int)(0xFF));

			*cursor = pixel;
			cursor = (uint *)((nint)cursor + sizeof(uint));
		}
	}	

	/// <summary>
	/// Levels here run 0 to 8190 around a midpoint of 4095, so one level can reach either table.
	/// Mode 2 again uses only blueLevel.
	/// </summary>
	internal static unsafe void ApplyRanged(int mode, int width, int height, uint *pixels, int redLevel, int greenLevel, int blueLevel)
	{
		if (mode < 0 || mode > 2)
			throw new InvalidArgumentException();
		
		int selectedMode = mode;
		switch (selectedMode)
		{
			case 0:
				ApplyRangedRgb(
					width, 
					height, 
					pixels, 
					redLevel, 
					greenLevel,
					blueLevel);
				break;
			case 1:
				ApplyRangedRgb(
					width, 
					height, 
					pixels, 
					redLevel, 
					greenLevel,
					blueLevel);
				break;
			case 2:
				ApplyRangedGray(
					width, 
					height, 
					pixels, 
					blueLevel);
				break;				
			default: // means unknown value
				throw new InvalidStateException();
		}	
	}
	
	/*Apply shade or highlight curves to RGB pixels */
	private static unsafe void ApplyRangedRgb(int width, int height, uint *pixels, int redLevel, int greenLevel, int blueLevel)
	{
			// Puts shade and highlight on one scale per channel. Each level is split at 4095, and
			// its distance from that midpoint picks the row.
			uint pixel = 0;
			byte *channels = null;
			uint *cursor = null;
			int count = 0;
			byte *redTable = null;
			byte *greenTable = null;
			byte *blueTable = null;

			if ( (nuint)pixels == 0) 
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
			// Ranged levels may reach 8190, double the fixed bound. The split below keeps every
			// row index within 0 to 4095.
			if (redLevel < 0 || redLevel > SpriteOps.RangedTableMax)
			{
				throw new InvalidArgumentException();
			}
			if (greenLevel < 0 || greenLevel > SpriteOps.RangedTableMax)
			{
				throw new InvalidArgumentException();
			}
			if (blueLevel < 0 || blueLevel > SpriteOps.RangedTableMax) 
			{
				throw new InvalidArgumentException();
			}

			// Here the no-change case is every level at the 4095 midpoint, not zero. A level of
			// zero selects the strongest shade row.
			if (redLevel == SpriteOps.UTableMax && greenLevel == SpriteOps.VTableMax && blueLevel == SpriteOps.VTableMax) 
			{
				return;
			}
			count = width * height;
			channels = (byte *)(&pixel);
			// At 4095 and above, the row is the level minus 4095 in HighlightCurveTable. Level
			// 5000 reads row 905 at offset 231680, and level 4095 itself reads row 0.
			if (redLevel >= SpriteOps.UTableMax) 
			{
				redTable = (ImageLookupTables.HighlightCurveTable + ((redLevel - SpriteOps.UTableMax) << 8));
			}
			else 
			{
				// Below the midpoint, the shade row counts down from 4095. Level 1000 reads row
				// 3095, level 0 reads row 4095, and level 4094 reads row 1.
				redTable = (ImageLookupTables.ShadeCurveTable + ((SpriteOps.UTableMax-redLevel) << 8) );
			}
			if (greenLevel >= SpriteOps.VTableMax) 
			{
				greenTable = ImageLookupTables.HighlightCurveTable + ((greenLevel - SpriteOps.VTableMax) << 8);
			}
			else 
			{
				greenTable = ImageLookupTables.ShadeCurveTable + ((SpriteOps.VTableMax-greenLevel) << 8);
			}
			if (blueLevel >= SpriteOps.VTableMax) 
			{
				blueTable = (ImageLookupTables.HighlightCurveTable + ((blueLevel - SpriteOps.VTableMax) << 8));
			}
			else 
			{
				blueTable = (ImageLookupTables.ShadeCurveTable + ((SpriteOps.VTableMax-blueLevel) << 8));
			}

			cursor = pixels;
			// The per-pixel mapping is the same as in the fixed RGB workers: bytes 0, 1 and 2 go
			// through the blue, green and red rows, and byte 3 becomes 0xFF.
			for (int i = 0; i < count; i++)
			{
				pixel = *cursor;
				*channels = blueTable[*channels];
				*((byte *)channels + 1) = greenTable[*((byte *)(channels + 1))];
				*((byte *)channels + 2) = redTable[*((byte *)(channels + 2))];

				*((sbyte *)channels + 3) = unchecked((sbyte)(int)(0xFF));
				*cursor = pixel;
				cursor = (uint *)((nint)cursor + sizeof(uint));
			}
	}
	
	/*Apply shade or highlight curve to grayscale pixels */
	private static unsafe void ApplyRangedGray(int width, int height, uint *pixels, int level)
	{
			// Grayscale form of the ranged split. It maps byte 0 and copies the result into bytes
			// 1 and 2.
			uint pixel = 0;
			byte *channels = null;
			uint *cursor = null;
			int count = 0;
			byte *table = null;

			if ((nuint) pixels == 0 ) 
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
			if (level < 0 || level > SpriteOps.RangedTableMax)
			{
				throw new InvalidArgumentException();
			}

			// The midpoint 4095 is the no-change level, while level 0 selects shade row 4095.
			if (level == SpriteOps.VTableMax) 
			{
				return;
			}
			count = (width * height);
			channels = (byte *)(&pixel);
			// Same split as the RGB case: level 6000 reads highlight row 1905, and level 95 reads
			// shade row 4000.
			if (level >= SpriteOps.VTableMax) 
			{
				table = (ImageLookupTables.HighlightCurveTable + ((level - SpriteOps.VTableMax) << 8));
			}
			else 
			{
				table = (ImageLookupTables.ShadeCurveTable + ((SpriteOps.VTableMax-level) << 8));
			}
			cursor = pixels;
			for (int i = 0; i < count; i++)
			{
				pixel = *cursor;
				*channels = table[*channels];

				*((byte *)channels+ 1) = *channels;
				*((byte *)channels + 2) = *channels;
				*((sbyte *)channels +3) = unchecked((sbyte)(int)(0xFF));

				*cursor = pixel;
				cursor = (uint *)((nint)cursor + sizeof(uint));
			}
	}

	/// <summary>
	/// Each channel has a threshold, a shade level and a highlight level. Mode 2 takes only the
	/// three blue arguments.
	/// </summary>
	internal static unsafe void ApplyBlended(int mode, int width, int height, uint *pixels, int redThreshold, int redShade, int redHighlight, int greenThreshold, int greenShade, int greenHighlight, int blueThreshold, int blueShade, int blueHighlight)
	{
		if (mode < 0 || mode > 2)
			throw new InvalidArgumentException();
		
		int selectedMode = mode;
		switch (selectedMode)
		{
			case 0:
				SpriteOps.ApplyBlendedRgb(width, height, pixels, redThreshold, redShade, redHighlight, greenThreshold, greenShade, greenHighlight, blueThreshold, blueShade, blueHighlight);
				break;
			case 1:
				SpriteOps.ApplyBlendedRgb(width, height, pixels, redThreshold, redShade, redHighlight, greenThreshold, greenShade, greenHighlight, blueThreshold, blueShade, blueHighlight);
				break;
			case 2:
				// The grayscale path takes the blue threshold, shade and highlight.
				SpriteOps.ApplyBlendedGray(width, height, pixels, blueThreshold, blueShade, blueHighlight);
				break;				
			default: // means unknown value
				throw new InvalidStateException();
		}	
	}


	/*Apply shade below and highlight above each channel's threshold */
	private static unsafe void ApplyBlendedRgb(int width, int height, uint *pixels, int redThreshold, int redShade, int redHighlight, int greenThreshold, int greenShade, int greenHighlight, int blueThreshold, int blueShade, int blueHighlight)
	{
		// Builds one merged 256-byte curve per channel in a rented block, then maps every pixel
		// through the merged curves. Each curve uses the shade row for input values below the
		// channel's threshold and the highlight row from the threshold up.
		uint pixel = 0;
		byte *channels = null;
		uint *cursor = null;
		int count = 0;
		byte *redTable = null;
		byte *greenTable = null;
		byte *blueTable = null;
		byte *redBuffer = null;
		byte *greenBuffer = null;
		byte *blueBuffer = null;
		PooledBlock block = null;
		System.Exception error = null;

		if ((System.IntPtr) pixels == System.IntPtr.Zero)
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
		if (redShade < 0 || redShade > SpriteOps.UTableMax) 
		{
			throw new InvalidArgumentException();
		}
		if (greenShade < 0 || greenShade > SpriteOps.UTableMax) 
		{
			throw new InvalidArgumentException();
		}
		if (blueShade < 0 || blueShade > SpriteOps.UTableMax) 
		{
			throw new InvalidArgumentException();
		}
		if (redHighlight < 0 || redHighlight > SpriteOps.UTableMax) 
		{
			throw new InvalidArgumentException();
		}
		if (greenHighlight < 0 || greenHighlight > SpriteOps.UTableMax) 
		{
			throw new InvalidArgumentException();
		}
		if (blueHighlight < 0 || blueHighlight > SpriteOps.UTableMax) 
		{
			throw new InvalidArgumentException();
		}

		// Thresholds are input byte values 0 to 255. They are checked even when the levels later
		// cause an early return.
		if (redThreshold < 0 || redThreshold > 255) 
		{
			throw new InvalidArgumentException();
		}
		if (greenThreshold < 0 || greenThreshold > 255) 
		{
			throw new InvalidArgumentException();
		}
		if (blueThreshold < 0 || blueThreshold > 255)
		{
			throw new InvalidArgumentException();
		}

		// The call changes nothing only when all six levels are zero, whatever the thresholds are.
		if (redHighlight == 0 && greenHighlight == 0 && blueHighlight == 0 && redShade == 0 && greenShade == 0 && blueShade == 0) 
		{
			return;
		}
		// A null block throws before the try, so nothing needs returning in that case.
		block = ImageLookupTables.Rent768Buffer();
		if (block == null) 
		{
			throw new InvalidStateException();
		}
		try
		{
			// The 768-byte block is split into three consecutive 256-byte curves: red at bytes 0
			// to 255, green at 256 to 511, and blue at 512 to 767.
			redBuffer = block.baseAddress;
			greenBuffer = (byte *)((nint)redBuffer + 256);
			blueBuffer = (byte *)((nint)greenBuffer + 256);
			count = width * height;
			channels = (byte *)(&pixel);

			// With redThreshold 128, entries 0 to 127 come from the shade row and 128 to 255 from
			// the highlight row. Threshold 0 copies no shade entries, and threshold 255 takes only
			// entry 255 from the highlight row.
			redTable = ImageLookupTables.ShadeCurveTable + (redShade<<8);
			for (int i = 0; i < redThreshold; i++) 
			{
				redBuffer[i] = redTable[i];
			}
			redTable = ImageLookupTables.HighlightCurveTable + (redHighlight<<8);
			for (int i = redThreshold; i < 256; i++) 
			{
				redBuffer[i] = redTable[i];
			}
			greenTable = ImageLookupTables.ShadeCurveTable + (greenShade<<8);
			for (int i = 0; i < greenThreshold; i++) 
			{
				greenBuffer[i] = greenTable[i];
			}
			greenTable = ImageLookupTables.HighlightCurveTable + (greenHighlight<<8);
			for (int i = greenThreshold; i < 256; i++) 
			{
				greenBuffer[i] = greenTable[i];
			}
			blueTable = ImageLookupTables.ShadeCurveTable + (blueShade<<8);
			for (int i = 0; i < blueThreshold; i++) 
			{
				blueBuffer[i] = blueTable[i];
			}
			blueTable = ImageLookupTables.HighlightCurveTable + (blueHighlight<<8);
			for (int i = blueThreshold; i < 256; i++) 
			{
				blueBuffer[i] = blueTable[i];
			}

			// From here on, the table pointers name the merged buffers rather than the global
			// rows, so the pixel loop matches the fixed workers.
			redTable = redBuffer;greenTable=greenBuffer;blueTable=blueBuffer;
			cursor = pixels;
			for (int i = 0;i<count;i++)
			{
				pixel = *cursor;
				*channels = blueTable[*channels];
				*((byte *)channels+  1) = greenTable[*((byte *)(channels + 1))];
				*((byte *)channels + 2) = redTable[*((byte *)(channels + 2))];
				*((sbyte *)channels + 3) = unchecked((sbyte)(int)(0xFF));
				*cursor = pixel;
				cursor = (uint *)((nint)cursor + sizeof(uint));
			}
			// The block goes back to the pool on success. The catch returns it only while block is
			// non-null, so it is cleared once returned.
			ImageLookupTables.Return768Buffer(block);
			block=null;
		} 
		catch (System.Exception ex) 
		{
			// Any exception inside the try, including one from the copy or pixel loops, is wrapped
			// in LookupMissException. The rented block is returned if still held, then the wrapper
			// is thrown.
			error = new LookupMissException(ex);
			if (block != null) 
			{
				ImageLookupTables.Return768Buffer(block);
				block=null;
			}
			throw error;
		}
	}			

	/*Apply shade below and highlight above the threshold (grayscale) */
	private static unsafe void ApplyBlendedGray(int width, int height, uint *pixels, int threshold, int shadeLevel, int highlightLevel)
	{
		// Grayscale form of the blended worker. It builds one merged curve in the first 256 bytes
		// of the rented block, applies it to byte 0 and copies the result into bytes 1 and 2.
		uint pixel = 0;
		byte *channels = null;
		uint *cursor = null;
		int count = 0;
		byte *table = null;
		byte *buffer = null;
		PooledBlock block = null;
		System.Exception error = null;

		if ((nuint) pixels == 0) 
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
		if (shadeLevel < 0 || shadeLevel > SpriteOps.UTableMax) 
		{
			throw new InvalidArgumentException();
		}
		if (highlightLevel < 0 || highlightLevel > SpriteOps.UTableMax) 
		{
			throw new InvalidArgumentException();
		}
		if (threshold < 0 || threshold > 255) 
		{
			throw new InvalidArgumentException();
		}

		// The call changes nothing only when both levels are zero.
		if (highlightLevel == 0 && shadeLevel == 0) 
		{
			return;
		}
		block = ImageLookupTables.Rent768Buffer();
		if (block == null) 
		{
			throw new InvalidStateException();
		}
		try
		{
			buffer = block.baseAddress;
			count = width * height;
			channels = (byte *)(&pixel);
			table = ImageLookupTables.ShadeCurveTable + (shadeLevel<<8);
			// With threshold 64, entries 0 to 63 come from the shade row and 64 to 255 from the
			// highlight row.
			for (int i = 0; i < threshold; i++) 
			{
				buffer[i] = table[i];
			}
			table = ImageLookupTables.HighlightCurveTable + (highlightLevel << 8);
			for (int i = threshold; i < 256; i++) 
			{
				buffer[i] = table[i];
			}
			table = buffer;

			cursor = pixels;
			for (int i = 0; i < count; i++)
			{
				pixel = *cursor;
				*channels = table[*channels];
				*((byte *)channels + 1) = *channels;
				*((byte *)channels + 2) = *channels;
				*((sbyte *)channels + 3) = unchecked((sbyte)(int)(0xFF));
				*cursor = pixel;
				cursor = (uint *)((nint)cursor + sizeof(uint));
			}
			// The block goes back to the pool on success. The catch returns it only while block is
			// non-null.
			ImageLookupTables.Return768Buffer(block);
			block=null;
		} 
		catch (System.Exception ex) 
		{
			// Failures are wrapped, the block is returned if still held, and the wrapper is
			// rethrown.
			error = new LookupMissException(ex);
			if (block != null) 
			{
				ImageLookupTables.Return768Buffer(block);
				block=null;
			}
			throw error;
		}
	}
}
