internal sealed partial class EdgeFilter
{
	/// <summary>
	/// Runs a 3x3 kernel over a packed 32-bit pixel image. The kernel gives the centre a weight of
	/// 12 and each of the eight neighbours a weight of -1. Only the byte at the lowest address of
	/// each source pixel is read. The result is written as a grey pixel with byte 3 set to 255.
	/// Neighbours that fall outside the image are replaced by the nearest pixel inside it, so the
	/// edges and corners are handled by separate passes after the interior pass.
	/// </summary>
	private unsafe static void ApplyLaplacianFilter2(int width, int height, uint* source, uint* destination, bool copyBack)
	{
		int pixelCount = 0;
		uint pixel = 0u;
		byte* pixelBytes = null;
		uint* target = null;
		int clampMask = 0;
		byte* center = null;
		byte* top = null;
		byte* bottom = null;
		byte* left = null;
		byte* topLeft = null;
		byte* bottomLeft = null;
		byte* right = null;
		byte* topRight = null;
		byte* bottomRight = null;
		int sum = 0;
		PooledBlock block = null;
		uint* buffer = null;
		// These checks sit outside the try block, so a bad size or a null source throws
		// InvalidArgumentException directly rather than being wrapped.
		if (width < 1)
		{
			throw new InvalidArgumentException();
		}
		if (height < 1)
		{
			throw new InvalidArgumentException();
		}
		if (source == null)
		{
			throw new InvalidArgumentException();
		}
		try
		{
			// width * height is the number of 32-bit pixels, used both to size the scratch block
			// and to bound the copy-back loop.
			pixelCount = width * height;
			// When there is no destination, the filter writes into a pooled scratch block and
			// later copies the result into source. It does not filter in place, because every pass
			// still has to read the original neighbours.
			if (destination == null)
			{
				// The byte size pixelCount*4 is rounded up to a multiple of 4096. For example,
				// 1000 pixels need 4000 bytes; 4000>>12<<12 is 0, which differs from 4000, so
				// 0+4096 = 4096 bytes are requested. Exactly 4096 bytes stays at 4096.
				block = BlockAllocator.AllocateStandardBytes(((pixelCount << 2 >> 12 << 12 != pixelCount << 2) ? ((pixelCount << 2 >> 12 << 12) + 4096) : (pixelCount << 2)), false);
				if (block == null)
				{
					// This exception is thrown inside the try block, so the catch below rethrows
					// it wrapped in LookupMissException.
					throw new AbortException();
				}
				buffer = (uint*)(void*)block.baseAddress;
			}
			else
			{
				buffer = destination;
			}
			// pixelBytes aliases the local pixel, so the four output bytes are assembled in place
			// and then stored as one uint.
			pixelBytes = (byte*)(void*)(&pixel);
			// The interior pass covers rows 1..height-2 and columns 1..width-2, where all eight
			// neighbours exist.
			if (width >= 3 && height >= 3)
			{
				// The first interior output is at row 1, column 1: buffer + width pixels, plus 4
				// bytes.
				target = (uint*)((byte*)(buffer + width) + 4u);
				// The nine pointers form a sliding 3x3 window whose top-left corner starts at
				// source pixel (0,0). Each step moves all nine pointers by one pixel, so they stay
				// three columns wide across three consecutive rows.
				topLeft = (byte*)(void*)source;
				left = topLeft + (width << 2);
				bottomLeft = left + (width << 2);
				top = (byte*)((uint*)topLeft + 1);
				center = (byte*)((uint*)left + 1);
				bottom = (byte*)((uint*)bottomLeft + 1);
				topRight = (byte*)((uint*)top + 1);
				right = (byte*)((uint*)center + 1);
				bottomRight = (byte*)((uint*)bottom + 1);
				for (int row = 0; row < height - 2; row++)
				{
					for (int column = 0; column < width - 2; column++)
					{
						// 16c - 4c equals 12c. A flat area where all nine bytes are v gives 12v -
						// 8v = 4v, so the full range of sums is -2040 to 3060.
						sum = -*topLeft + -*top + -*topRight + -*left + (*center * 16 - *center * 4) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
						// sum >> 31 is -1 for a negative sum and 0 otherwise, so this sets
						// negative sums to 0 without a branch. For example, -50 becomes 0.
						sum = (~(sum >> 31) & sum);
						// Subtraction binds tighter than the shift, so this is (1020 - sum) >> 31.
						// It gives -1 only when sum exceeds 1020, and the next line then replaces
						// sum with 1020. For example, 1500 becomes 1020, while 700 passes through
						// unchanged.
						clampMask = 1020 - sum >> 31;
						// After clamping, sum is in 0..1020, which is the index range this pass
						// uses in Step4Table. A flat area of value 255 lands exactly on 1020.
						sum = (~clampMask & sum | clampMask & 1020);
						*pixelBytes = ImageLookupTables.Step4Table[sum];
						pixelBytes[1] = *pixelBytes;
						pixelBytes[2] = *pixelBytes;
						pixelBytes[3] = 255;
						*target = pixel;
						target = (uint*)((byte*)target + 4u);
						topLeft = (byte*)((uint*)topLeft + 1);
						left = (byte*)((uint*)left + 1);
						bottomLeft = (byte*)((uint*)bottomLeft + 1);
						top = (byte*)((uint*)top + 1);
						center = (byte*)((uint*)center + 1);
						bottom = (byte*)((uint*)bottom + 1);
						topRight = (byte*)((uint*)topRight + 1);
						right = (byte*)((uint*)right + 1);
						bottomRight = (byte*)((uint*)bottomRight + 1);
					}
					// Skipping two pixels steps past the last column of this row and the first
					// column of the next, which the edge passes fill in. This realigns the window
					// at column 0 of the next row.
					target = (uint*)((byte*)target + 8u);
					topLeft = (byte*)((uint*)topLeft + 2);
					left = (byte*)((uint*)left + 2);
					bottomLeft = (byte*)((uint*)bottomLeft + 2);
					top = (byte*)((uint*)top + 2);
					center = (byte*)((uint*)center + 2);
					bottom = (byte*)((uint*)bottom + 2);
					topRight = (byte*)((uint*)topRight + 2);
					right = (byte*)((uint*)right + 2);
					bottomRight = (byte*)((uint*)bottomRight + 2);
				}
			}
			// This pass fills the first and last columns for rows 1..height-2.
			if (height >= 3)
			{
				if (width >= 2)
				{
					// In the left-column window the missing left neighbours alias the centre
					// column. This makes the left edge repeat itself.
					target = buffer + width;
					topLeft = (byte*)(void*)source;
					left = topLeft + (width << 2);
					bottomLeft = left + (width << 2);
					top = topLeft;
					center = left;
					bottom = bottomLeft;
					topRight = (byte*)((uint*)top + 1);
					right = (byte*)((uint*)center + 1);
					bottomRight = (byte*)((uint*)bottom + 1);
					for (int row = 0; row < height - 2; row++)
					{
						sum = -*topLeft + -*top + -*topRight + -*left + (*center * 16 - *center * 4) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
						sum = (~(sum >> 31) & sum);
						clampMask = 1020 - sum >> 31;
						sum = (~clampMask & sum | clampMask & 1020);
						*pixelBytes = ImageLookupTables.Step4Table[sum];
						pixelBytes[1] = *pixelBytes;
						pixelBytes[2] = *pixelBytes;
						pixelBytes[3] = 255;
						*target = pixel;
						// Each step moves the window down one full row, that is, width pixels.
						target += width;
						topLeft = (byte*)((uint*)topLeft + width);
						left = (byte*)((uint*)left + width);
						bottomLeft = (byte*)((uint*)bottomLeft + width);
						top = topLeft;
						center = left;
						bottom = bottomLeft;
						topRight = (byte*)((uint*)top + 1);
						right = (byte*)((uint*)center + 1);
						bottomRight = (byte*)((uint*)bottom + 1);
					}
					// Row 1, last column: buffer + 2*width pixels, minus one pixel.
					target = (uint*)((byte*)(buffer + (width << 1)) - 4);
					// For the right column, the missing right-hand neighbours alias the centre
					// column instead.
					topRight = (byte*)((uint*)(source + width) - 1);
					right = topRight + (width << 2);
					bottomRight = right + (width << 2);
					top = topRight;
					center = right;
					bottom = bottomRight;
					topLeft = (byte*)((uint*)top - 1);
					left = (byte*)((uint*)center - 1);
					bottomLeft = (byte*)((uint*)bottom - 1);
					for (int row = 0; row < height - 2; row++)
					{
						sum = -*topLeft + -*top + -*topRight + -*left + (*center * 16 - *center * 4) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
						sum = (~(sum >> 31) & sum);
						clampMask = 1020 - sum >> 31;
						sum = (~clampMask & sum | clampMask & 1020);
						*pixelBytes = ImageLookupTables.Step4Table[sum];
						pixelBytes[1] = *pixelBytes;
						pixelBytes[2] = *pixelBytes;
						pixelBytes[3] = 255;
						*target = pixel;
						target += width;
						topRight = (byte*)((uint*)topRight + width);
						right = (byte*)((uint*)right + width);
						bottomRight = (byte*)((uint*)bottomRight + width);
						top = topRight;
						center = right;
						bottom = bottomRight;
						topLeft = (byte*)((uint*)top - 1);
						left = (byte*)((uint*)center - 1);
						bottomLeft = (byte*)((uint*)bottom - 1);
					}
				}
				else
				{
					// Only width == 1 reaches here. Each pixel is a row, so target starts at pixel
					// 1, which is row 1. All horizontal neighbours collapse onto the same column,
					// leaving only the vertical differences.
					target = (uint*)((byte*)buffer + 4u);
					topLeft = (byte*)(void*)source;
					left = (byte*)((uint*)topLeft + 1);
					bottomLeft = (byte*)((uint*)left + 1);
					top = topLeft;
					center = left;
					bottom = bottomLeft;
					topRight = top;
					right = center;
					bottomRight = bottom;
					for (int row = 0; row < height - 2; row++)
					{
						sum = -*topLeft + -*top + -*topRight + -*left + (*center * 16 - *center * 4) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
						sum = (~(sum >> 31) & sum);
						clampMask = 1020 - sum >> 31;
						sum = (~clampMask & sum | clampMask & 1020);
						*pixelBytes = ImageLookupTables.Step4Table[sum];
						pixelBytes[1] = *pixelBytes;
						pixelBytes[2] = *pixelBytes;
						pixelBytes[3] = 255;
						*target = pixel;
						target = (uint*)((byte*)target + 4u);
						topLeft = (byte*)((uint*)topLeft + 1);
						left = (byte*)((uint*)left + 1);
						bottomLeft = (byte*)((uint*)bottomLeft + 1);
						top = topLeft;
						center = left;
						bottom = bottomLeft;
						topRight = top;
						right = center;
						bottomRight = bottom;
					}
				}
			}
			// This pass fills the first and last rows for columns 1..width-2. The corners are left
			// to the pass below.
			if (width >= 3)
			{
				if (height >= 2)
				{
					// The top row starts at column 1. The missing upper neighbours alias the
					// centre row, so topLeft equals left, top equals center, and topRight equals
					// right.
					target = (uint*)((byte*)buffer + 4u);
					topLeft = (byte*)(void*)source;
					left = topLeft;
					bottomLeft = left + (width << 2);
					top = (byte*)((uint*)topLeft + 1);
					center = top;
					bottom = (byte*)((uint*)bottomLeft + 1);
					topRight = (byte*)((uint*)top + 1);
					right = topRight;
					bottomRight = (byte*)((uint*)bottom + 1);
					for (int column = 0; column < width - 2; column++)
					{
						sum = -*topLeft + -*top + -*topRight + -*left + (*center * 16 - *center * 4) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
						sum = (~(sum >> 31) & sum);
						clampMask = 1020 - sum >> 31;
						sum = (~clampMask & sum | clampMask & 1020);
						*pixelBytes = ImageLookupTables.Step4Table[sum];
						pixelBytes[1] = *pixelBytes;
						pixelBytes[2] = *pixelBytes;
						pixelBytes[3] = 255;
						*target = pixel;
						target = (uint*)((byte*)target + 4u);
						topLeft = (byte*)((uint*)topLeft + 1);
						left = topLeft;
						bottomLeft = (byte*)((uint*)bottomLeft + 1);
						top = (byte*)((uint*)topLeft + 1);
						center = top;
						bottom = (byte*)((uint*)bottomLeft + 1);
						topRight = (byte*)((uint*)top + 1);
						right = topRight;
						bottomRight = (byte*)((uint*)bottom + 1);
					}
					// The bottom row starts at row height-1, column 1. The window's top row is
					// source row height-2, and the missing lower neighbours alias the centre row.
					target = (uint*)((byte*)(buffer + width * height - width) + 4u);
					topLeft = (byte*)(source + width * height - (width << 1));
					left = topLeft + (width << 2);
					bottomLeft = left;
					top = (byte*)((uint*)topLeft + 1);
					center = (byte*)((uint*)left + 1);
					bottom = center;
					topRight = (byte*)((uint*)top + 1);
					right = (byte*)((uint*)center + 1);
					bottomRight = right;
					for (int column = 0; column < width - 2; column++)
					{
						sum = -*topLeft + -*top + -*topRight + -*left + (*center * 16 - *center * 4) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
						sum = (~(sum >> 31) & sum);
						clampMask = 1020 - sum >> 31;
						sum = (~clampMask & sum | clampMask & 1020);
						*pixelBytes = ImageLookupTables.Step4Table[sum];
						pixelBytes[1] = *pixelBytes;
						pixelBytes[2] = *pixelBytes;
						pixelBytes[3] = 255;
						*target = pixel;
						target = (uint*)((byte*)target + 4u);
						topLeft = (byte*)((uint*)topLeft + 1);
						left = (byte*)((uint*)left + 1);
						bottomLeft = left;
						top = (byte*)((uint*)topLeft + 1);
						center = (byte*)((uint*)left + 1);
						bottom = center;
						topRight = (byte*)((uint*)top + 1);
						right = (byte*)((uint*)center + 1);
						bottomRight = right;
					}
				}
				else
				{
					// Only height == 1 reaches here. All three window rows alias the single source
					// row, so only the horizontal neighbours differ.
					target = (uint*)((byte*)buffer + 4u);
					topLeft = (byte*)(void*)source;
					left = topLeft;
					bottomLeft = left;
					top = (byte*)((uint*)topLeft + 1);
					center = top;
					bottom = center;
					topRight = (byte*)((uint*)top + 1);
					right = topRight;
					bottomRight = right;
					for (int column = 0; column < width - 2; column++)
					{
						sum = -*topLeft + -*top + -*topRight + -*left + (*center * 16 - *center * 4) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
						sum = (~(sum >> 31) & sum);
						clampMask = 1020 - sum >> 31;
						sum = (~clampMask & sum | clampMask & 1020);
						*pixelBytes = ImageLookupTables.Step4Table[sum];
						pixelBytes[1] = *pixelBytes;
						pixelBytes[2] = *pixelBytes;
						pixelBytes[3] = 255;
						*target = pixel;
						target = (uint*)((byte*)target + 4u);
						topLeft = (byte*)((uint*)topLeft + 1);
						left = topLeft;
						bottomLeft = left;
						top = (byte*)((uint*)topLeft + 1);
						center = top;
						bottom = center;
						topRight = (byte*)((uint*)top + 1);
						right = topRight;
						bottomRight = right;
					}
				}
			}
			// With at least two rows and two columns, each of the four corners gets a window where
			// the two missing sides alias the centre pixel's row and column.
			if (width >= 2 && height >= 2)
			{
				target = buffer;
				topLeft = (byte*)(void*)source;
				left = topLeft;
				bottomLeft = left + (width << 2);
				top = topLeft;
				center = top;
				bottom = bottomLeft;
				topRight = (byte*)((uint*)top + 1);
				right = topRight;
				bottomRight = (byte*)((uint*)bottom + 1);
				sum = -*topLeft + -*top + -*topRight + -*left + (*center * 16 - *center * 4) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
				sum = (~(sum >> 31) & sum);
				clampMask = 1020 - sum >> 31;
				sum = (~clampMask & sum | clampMask & 1020);
				*pixelBytes = ImageLookupTables.Step4Table[sum];
				pixelBytes[1] = *pixelBytes;
				pixelBytes[2] = *pixelBytes;
				pixelBytes[3] = 255;
				*target = pixel;
				// Top-right corner: the last pixel of row 0.
				target = (uint*)((byte*)(buffer + width) - 4);
				topRight = (byte*)((uint*)(source + width) - 1);
				right = topRight;
				bottomRight = right + (width << 2);
				top = topRight;
				center = top;
				bottom = bottomRight;
				topLeft = (byte*)((uint*)top - 1);
				left = topLeft;
				bottomLeft = (byte*)((uint*)bottom - 1);
				sum = -*topLeft + -*top + -*topRight + -*left + (*center * 16 - *center * 4) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
				sum = (~(sum >> 31) & sum);
				clampMask = 1020 - sum >> 31;
				sum = (~clampMask & sum | clampMask & 1020);
				*pixelBytes = ImageLookupTables.Step4Table[sum];
				pixelBytes[1] = *pixelBytes;
				pixelBytes[2] = *pixelBytes;
				pixelBytes[3] = 255;
				*target = pixel;
				// Bottom-left corner: the first pixel of the last row, with source row height-2
				// above it.
				target = buffer + width * height - width;
				topLeft = (byte*)(source + width * height - (width << 1));
				left = topLeft + (width << 2);
				bottomLeft = left;
				top = topLeft;
				center = left;
				bottom = center;
				topRight = (byte*)((uint*)top + 1);
				right = (byte*)((uint*)center + 1);
				bottomRight = right;
				sum = -*topLeft + -*top + -*topRight + -*left + (*center * 16 - *center * 4) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
				sum = (~(sum >> 31) & sum);
				clampMask = 1020 - sum >> 31;
				sum = (~clampMask & sum | clampMask & 1020);
				*pixelBytes = ImageLookupTables.Step4Table[sum];
				pixelBytes[1] = *pixelBytes;
				pixelBytes[2] = *pixelBytes;
				pixelBytes[3] = 255;
				*target = pixel;
				// Bottom-right corner: the last pixel of the whole image.
				target = (uint*)((byte*)(buffer + width * height) - 4);
				topRight = (byte*)((uint*)(source + width * height - width) - 1);
				right = topRight + (width << 2);
				bottomRight = right;
				top = topRight;
				center = right;
				bottom = center;
				topLeft = (byte*)((uint*)top - 1);
				left = (byte*)((uint*)center - 1);
				bottomLeft = left;
				sum = -*topLeft + -*top + -*topRight + -*left + (*center * 16 - *center * 4) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
				sum = (~(sum >> 31) & sum);
				clampMask = 1020 - sum >> 31;
				sum = (~clampMask & sum | clampMask & 1020);
				*pixelBytes = ImageLookupTables.Step4Table[sum];
				pixelBytes[1] = *pixelBytes;
				pixelBytes[2] = *pixelBytes;
				pixelBytes[3] = 255;
				*target = pixel;
			}
			else if (width == 1 && height == 1)
			{
				// For a 1x1 image all nine pointers reference the one pixel, so the sum is 12c -
				// 8c = 4c. For example, c = 100 gives index 400.
				target = buffer;
				topLeft = (byte*)(void*)source;
				left = topLeft;
				bottomLeft = left;
				top = topLeft;
				center = top;
				bottom = center;
				topRight = top;
				right = topRight;
				bottomRight = right;
				sum = -*topLeft + -*top + -*topRight + -*left + (*center * 16 - *center * 4) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
				sum = (~(sum >> 31) & sum);
				clampMask = 1020 - sum >> 31;
				sum = (~clampMask & sum | clampMask & 1020);
				*pixelBytes = ImageLookupTables.Step4Table[sum];
				pixelBytes[1] = *pixelBytes;
				pixelBytes[2] = *pixelBytes;
				pixelBytes[3] = 255;
				*target = pixel;
			}
			else if (width == 1)
			{
				// width == 1 with height >= 2: this writes the top and bottom ends of the column.
				// Any middle rows were already written by the single-column pass above.
				target = buffer;
				topLeft = (byte*)(void*)source;
				left = topLeft;
				bottomLeft = (byte*)((uint*)left + 1);
				top = topLeft;
				center = top;
				bottom = bottomLeft;
				topRight = top;
				right = topRight;
				bottomRight = bottom;
				sum = -*topLeft + -*top + -*topRight + -*left + (*center * 16 - *center * 4) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
				sum = (~(sum >> 31) & sum);
				clampMask = 1020 - sum >> 31;
				sum = (~clampMask & sum | clampMask & 1020);
				*pixelBytes = ImageLookupTables.Step4Table[sum];
				pixelBytes[1] = *pixelBytes;
				pixelBytes[2] = *pixelBytes;
				pixelBytes[3] = 255;
				*target = pixel;
				// With width 1, this is pixel height-1, read against source pixel height-2 above
				// it.
				target = buffer + width * height - width;
				topLeft = (byte*)(source + width * height - (width << 1));
				left = (byte*)((uint*)topLeft + 1);
				bottomLeft = left;
				top = topLeft;
				center = left;
				bottom = center;
				topRight = top;
				right = center;
				bottomRight = right;
				sum = -*topLeft + -*top + -*topRight + -*left + (*center * 16 - *center * 4) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
				sum = (~(sum >> 31) & sum);
				clampMask = 1020 - sum >> 31;
				sum = (~clampMask & sum | clampMask & 1020);
				*pixelBytes = ImageLookupTables.Step4Table[sum];
				pixelBytes[1] = *pixelBytes;
				pixelBytes[2] = *pixelBytes;
				pixelBytes[3] = 255;
				*target = pixel;
			}
			else
			{
				// The remaining case is height == 1 with width >= 2, so only the two ends of the
				// row are left. Each end uses the one horizontal neighbour it has.
				target = buffer;
				topLeft = (byte*)(void*)source;
				left = topLeft;
				bottomLeft = left;
				top = topLeft;
				center = top;
				bottom = center;
				topRight = (byte*)((uint*)top + 1);
				right = topRight;
				bottomRight = right;
				sum = -*topLeft + -*top + -*topRight + -*left + (*center * 16 - *center * 4) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
				sum = (~(sum >> 31) & sum);
				clampMask = 1020 - sum >> 31;
				sum = (~clampMask & sum | clampMask & 1020);
				*pixelBytes = ImageLookupTables.Step4Table[sum];
				pixelBytes[1] = *pixelBytes;
				pixelBytes[2] = *pixelBytes;
				pixelBytes[3] = 255;
				*target = pixel;
				target = (uint*)((byte*)(buffer + width) - 4);
				topRight = (byte*)((uint*)(source + width) - 1);
				right = topRight;
				bottomRight = right;
				top = topRight;
				center = top;
				bottom = center;
				topLeft = (byte*)((uint*)top - 1);
				left = topLeft;
				bottomLeft = left;
				sum = -*topLeft + -*top + -*topRight + -*left + (*center * 16 - *center * 4) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
				sum = (~(sum >> 31) & sum);
				clampMask = 1020 - sum >> 31;
				sum = (~clampMask & sum | clampMask & 1020);
				*pixelBytes = ImageLookupTables.Step4Table[sum];
				pixelBytes[1] = *pixelBytes;
				pixelBytes[2] = *pixelBytes;
				pixelBytes[3] = 255;
				*target = pixel;
			}
			// Across all the passes, each output pixel has been written once. The result is copied
			// into source when the caller asked for it, or whenever a scratch block was used,
			// since that block is released next.
			if (copyBack || block != null)
			{
				for (int index = 0; index < pixelCount; index++)
				{
					source[index] = buffer[index];
				}
			}
			if (block != null)
			{
				// The block is disposed and cleared on success. This way the catch path only frees
				// it if the failure came before this point.
				block.Dispose();
				block = null;
			}
		}
		catch (global::System.Exception ex)
		{
			// Any failure inside the try block releases the scratch block first and is then
			// rethrown as LookupMissException with the original exception attached.
			if (block != null)
			{
				block.Dispose();
				block = null;
			}
			throw new LookupMissException((object)ex);
		}
	}

	/// <summary>
	/// Chooses a filter by mode after checking that mode is in 0..2. All other arguments are passed
	/// through unchanged.
	/// </summary>
	private unsafe static void DispatchFilter4(int mode, int width, int height, uint* source, uint* destination, bool copyBack)
	{
		if (mode < 0 || mode > 2)
		{
			throw new InvalidArgumentException();
		}
		int selected = mode;
		switch (selected)
		{
		// Modes 0 and 1 both route to DetectEdges2, with identical arguments.
		case 0:
			DetectEdges2(width, height, source, destination, copyBack);
			break;
		case 1:
			DetectEdges2(width, height, source, destination, copyBack);
			break;
		case 2:
			// Mode 2 selects the 3x3 kernel routine above. The same rules apply: a null
			// destination means the result lands in source.
			ApplyLaplacianFilter2(width, height, source, destination, copyBack);
			break;
		default:
			throw new InvalidStateException();
		}
	}
}
