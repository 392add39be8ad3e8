internal sealed partial class EdgeFilter
{
	/// <summary>
	/// Runs a 3x3 filter over the byte at each pixel's lowest address and writes one grey, opaque
	/// pixel per input pixel into target. The centre weight is 17 and each of the eight neighbour
	/// weights is -1. Interior pixels are done first, then the edge columns, the top and bottom
	/// rows, and finally the corners. Each pass points missing neighbours back at the nearest
	/// existing pixel, so every output pixel is written once. The argument checks run before the
	/// try block, so their IndexFault reaches the caller unwrapped.
	/// </summary>
	private static unsafe void ApplyKernelFilter(int width, int height, uint* pixels, uint* buffer, bool copyBack)
	{
		int pixelCount = 0;
		uint packed = 0u;
		byte* packedBytes = null;
		uint* output = null;
		int mask = 0;
		byte* center = null;
		byte* top = null;
		byte* bottom = null;
		byte* left = null;
		byte* topLeft = null;
		byte* bottomLeft = null;
		byte* right = null;
		byte* topRight = null;
		byte* bottomRight = null;
		int value = 0;
		// Non-null only while scratch memory allocated here is alive; it decides both the copy
		// back into pixels and the disposal on either exit path.
		NativeBuffer tempBuffer = null;
		uint* target = null;
		// Zero or negative sizes are rejected up front; every later branch assumes at least one
		// row and one column.
		if (width < 1)
		{
			throw new IndexFault();
		}
		if (height < 1)
		{
			throw new IndexFault();
		}
		if (pixels == null)
		{
			throw new IndexFault();
		}
		try
		{
			// Total pixel count, used for the scratch size and for the final copy loop.
			pixelCount = width * height;
			if (buffer == null)
			{
				// Requests pixelCount*4 bytes rounded up to a whole multiple of 4096. For example,
				// 100 pixels give 400 bytes and a request of 4096, while 1024 pixels give 4096
				// bytes, which is already aligned and passed as is.
				tempBuffer = BufferAllocator.dhx(((pixelCount << 2) >> 12 << 12 == (pixelCount << 2) ? (pixelCount << 2) : ((pixelCount << 2) >> 12 << 12) + 4096), false);
				if (tempBuffer == null)
				{
					throw new EmptyFault();
				}
				// The scratch memory's dhc member is used as the base of the output image, one
				// uint per pixel.
				target = (uint*)tempBuffer.dhc;
			}
			else
			{
				// A caller-supplied buffer receives the output directly; writes reach up to index
				// width*height-1, so it must hold that many uints.
				target = buffer;
			}
			// packed is assembled byte by byte through this pointer and then stored as one uint.
			packedBytes = (byte*)(&packed);
			// Interior pass covers every pixel with all eight neighbours: rows 1 to height-2 and
			// columns 1 to width-2.
			if (width >= 3 && height >= 3)
			{
				// Output starts at row 1, column 1, which is target + width + 1.
				output = ((uint*)(((nint)(target + width)) + 4));
				// The nine byte pointers form a sliding window. Its left column sits on input
				// column 0 of rows 0, 1 and 2, and its middle and right columns are 4 and 8 bytes
				// further along.
				topLeft = (byte*)pixels;
				left = topLeft + (width << 2);
				bottomLeft = left + (width << 2);
				top = (byte*)(((nint)topLeft) + 4);
				center = (byte*)(((nint)left) + 4);
				bottom = (byte*)(((nint)bottomLeft) + 4);
				topRight = (byte*)(((nint)top) + 4);
				right = (byte*)(((nint)center) + 4);
				bottomRight = (byte*)(((nint)bottom) + 4);
				for (int row = 0; row < height - 2; row++)
				{
					for (int col = 0; col < width - 2; col++)
					{
						// 16c + 2c - c equals 17c, so the sum is 17 times the centre minus the
						// eight neighbours. With bytes in 0..255 the result lies between -2040 and
						// 4335.
						value = -*topLeft + -*top + -*topRight + -*left + (((*center << 4) + ((*center << 1) - *center))) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
						// Branch-free clamp at zero: for negatives, value >> 31 is -1, its
						// complement is 0, and the AND yields 0; for non-negatives the mask is all
						// ones and value passes through.
						value = ~(value >> 31) & value;
						// mask becomes -1 only when value exceeds 2295, because 2295 - value is
						// then negative.
						mask = 2295 - value >> 31;
						// Picks 2295 when mask is -1 and value otherwise, so the table index stays
						// in 0..2295. For example, a centre of 255 with all-zero neighbours gives
						// 4335, which becomes 2295.
						value = (~mask & value | mask & 2295);
						*packedBytes = LookupTables.ClampTable[value];
						*(packedBytes + 1) = *packedBytes;
						*(packedBytes + 2) = *packedBytes;
						*(sbyte*)(packedBytes + 3) = unchecked((sbyte)(~0));
						*output = packed;
						// Each step moves the output and all nine window pointers one pixel (4
						// bytes) to the right.
						output = (uint*)(((nint)output) + 4);
						topLeft = (byte*)(((nint)topLeft) + 4);
						left = (byte*)(((nint)left) + 4);
						bottomLeft = (byte*)(((nint)bottomLeft) + 4);
						top = (byte*)(((nint)top) + 4);
						center = (byte*)(((nint)center) + 4);
						bottom = (byte*)(((nint)bottom) + 4);
						topRight = (byte*)(((nint)topRight) + 4);
						right = (byte*)(((nint)right) + 4);
						bottomRight = (byte*)(((nint)bottomRight) + 4);
					}
					// After width-2 steps the window's left column is at column width-2. Skipping
					// two more pixels puts it on column 0 of the next row and puts the output on
					// column 1 of that row.
					output = (uint*)(((nint)output) + 8);
					topLeft += 8;
					left += 8;
					bottomLeft += 8;
					top += 8;
					center += 8;
					bottom += 8;
					topRight += 8;
					right += 8;
					bottomRight += 8;
				}
			}
			// The left and right edge columns cover rows 1 to height-2, so they need at least
			// three rows.
			bool hasInner = height >= 3;
			if (hasInner)
			{
				bool hasNeighbour = width >= 2;
				if (hasNeighbour)
				{
					// Left column pass starts the output at row 1, column 0. The window's left
					// column is aliased to its centre column, so the missing column -1 repeats
					// column 0.
					output = target + width;
					topLeft = (byte*)pixels;
					left = topLeft + (width << 2);
					bottomLeft = left + (width << 2);
					top = topLeft;
					center = left;
					bottom = bottomLeft;
					topRight = (byte*)(((nint)top) + 4);
					right = (byte*)(((nint)center) + 4);
					bottomRight = (byte*)(((nint)bottom) + 4);
					// One output per row; all pointers advance a whole row (width*4 bytes), and
					// the aliases are rebuilt from the advanced pointers.
					for (int row = 0; row < height - 2; row++)
					{
						value = -*topLeft + -*top + -*topRight + -*left + (((*center << 4) + ((*center << 1) - *center))) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
						value = ~(value >> 31) & value;
						mask = 2295 - value >> 31;
						value = (~mask & value | mask & 2295);
						*packedBytes = LookupTables.ClampTable[value];
						*(packedBytes + 1) = *packedBytes;
						*(packedBytes + 2) = *packedBytes;
						*(sbyte*)(packedBytes + 3) = unchecked((sbyte)(~0));
						*output = packed;
						output += width;
						topLeft += width << 2;
						left += width << 2;
						bottomLeft += width << 2;
						top = topLeft;
						center = left;
						bottom = bottomLeft;
						topRight = (byte*)(((nint)top) + 4);
						right = (byte*)(((nint)center) + 4);
						bottomRight = (byte*)(((nint)bottom) + 4);
					}
					// Right column pass starts the output at row 1, last column, which is target +
					// 2*width - 1. The window's right column aliases its centre, so the missing
					// column repeats column width-1.
					output = (uint*)(((nint)(target + (width << 1))) - 4);
					topRight = (byte*)(((nint)(pixels + width)) - 4);
					right = topRight + (width << 2);
					bottomRight = right + (width << 2);
					top = topRight;
					center = right;
					bottom = bottomRight;
					topLeft = (byte*)(((nint)top) - 4);
					left = (byte*)(((nint)center) - 4);
					bottomLeft = (byte*)(((nint)bottom) - 4);
					for (int row = 0; row < height - 2; row++)
					{
						value = -*topLeft + -*top + -*topRight + -*left + (((*center << 4) + ((*center << 1) - *center))) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
						value = ~(value >> 31) & value;
						mask = 2295 - value >> 31;
						value = (~mask & value | mask & 2295);
						*packedBytes = LookupTables.ClampTable[value];
						*(packedBytes + 1) = *packedBytes;
						*(packedBytes + 2) = *packedBytes;
						*(sbyte*)(packedBytes + 3) = unchecked((sbyte)(~0));
						*output = packed;
						output += width;
						topRight += width << 2;
						right += width << 2;
						bottomRight += width << 2;
						top = topRight;
						center = right;
						bottom = bottomRight;
						topLeft = (byte*)(((nint)top) - 4);
						left = (byte*)(((nint)center) - 4);
						bottomLeft = (byte*)(((nint)bottom) - 4);
					}
				}
				else
				{
					// Single-column image: 4 bytes past target is row 1, because each row is one
					// pixel wide.
					output = (uint*)(((nint)target) + 4);
					topLeft = (byte*)pixels;
					left = (byte*)(((nint)topLeft) + 4);
					// With width 1, consecutive pixels are consecutive rows, so these are rows 0,
					// 1 and 2. Every window column collapses onto that one input column.
					bottomLeft = (byte*)(((nint)left) + 4);
					top = topLeft;
					center = left;
					bottom = bottomLeft;
					topRight = top;
					right = center;
					bottomRight = bottom;
					for (int row = 0; row < height - 2; row++)
					{
						value = -*topLeft + -*top + -*topRight + -*left + (((*center << 4) + ((*center << 1) - *center))) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
						value = ~(value >> 31) & value;
						mask = 2295 - value >> 31;
						value = (~mask & value | mask & 2295);
						*packedBytes = LookupTables.ClampTable[value];
						*(packedBytes + 1) = *packedBytes;
						*(packedBytes + 2) = *packedBytes;
						*(sbyte*)(packedBytes + 3) = unchecked((sbyte)(~0));
						*output = packed;
						// With width 1, moving 4 bytes advances one full row.
						output = (uint*)(((nint)output) + 4);
						topLeft = (byte*)(((nint)topLeft) + 4);
						left = (byte*)(((nint)left) + 4);
						bottomLeft = (byte*)(((nint)bottomLeft) + 4);
						top = topLeft;
						center = left;
						bottom = bottomLeft;
						topRight = top;
						right = center;
						bottomRight = bottom;
					}
				}
			}
			// The top and bottom rows cover columns 1 to width-2, so they need at least three
			// columns.
			hasInner = width >= 3;
			if (hasInner)
			{
				bool hasNeighbour = height >= 2;
				if (hasNeighbour)
				{
					// Top row pass: the window's top row aliases row 0 itself, so the missing row
					// -1 repeats row 0, while the bottom row reads row 1.
					output = (uint*)(((nint)target) + 4);
					topLeft = (byte*)pixels;
					left = topLeft;
					bottomLeft = left + (width << 2);
					top = (byte*)(((nint)topLeft) + 4);
					center = top;
					bottom = (byte*)(((nint)bottomLeft) + 4);
					topRight = (byte*)(((nint)top) + 4);
					right = topRight;
					bottomRight = (byte*)(((nint)bottom) + 4);
					for (int col = 0; col < width - 2; col++)
					{
						value = -*topLeft + -*top + -*topRight + -*left + (((*center << 4) + ((*center << 1) - *center))) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
						value = ~(value >> 31) & value;
						mask = 2295 - value >> 31;
						value = (~mask & value | mask & 2295);
						*packedBytes = LookupTables.ClampTable[value];
						*(packedBytes + 1) = *packedBytes;
						*(packedBytes + 2) = *packedBytes;
						*(sbyte*)(packedBytes + 3) = unchecked((sbyte)(~0));
						*output = packed;
						output = (uint*)(((nint)output) + 4);
						topLeft = (byte*)(((nint)topLeft) + 4);
						left = topLeft;
						bottomLeft = (byte*)(((nint)bottomLeft) + 4);
						top = (byte*)(((nint)topLeft) + 4);
						center = top;
						bottom = (byte*)(((nint)bottomLeft) + 4);
						topRight = (byte*)(((nint)top) + 4);
						right = topRight;
						bottomRight = (byte*)(((nint)bottom) + 4);
					}
					// Bottom row pass writes the last row from column 1. topLeft starts on row
					// height-2, and the window's bottom row aliases the centre row height-1.
					output = (uint*)(((nint)(target + width * height - width)) + 4);
					topLeft = (byte*)(pixels + width * height - (width << 1));
					left = topLeft + (width << 2);
					bottomLeft = left;
					top = (byte*)(((nint)topLeft) + 4);
					center = (byte*)(((nint)left) + 4);
					bottom = center;
					topRight = (byte*)(((nint)top) + 4);
					right = (byte*)(((nint)center) + 4);
					bottomRight = right;
					for (int col = 0; col < width - 2; col++)
					{
						value = -*topLeft + -*top + -*topRight + -*left + (((*center << 4) + ((*center << 1) - *center))) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
						value = ~(value >> 31) & value;
						mask = 2295 - value >> 31;
						value = (~mask & value | mask & 2295);
						*packedBytes = LookupTables.ClampTable[value];
						*(packedBytes + 1) = *packedBytes;
						*(packedBytes + 2) = *packedBytes;
						*(sbyte*)(packedBytes + 3) = unchecked((sbyte)(~0));
						*output = packed;
						output = (uint*)(((nint)output) + 4);
						topLeft = (byte*)(((nint)topLeft) + 4);
						left = (byte*)(((nint)left) + 4);
						bottomLeft = left;
						top = (byte*)(((nint)topLeft) + 4);
						center = (byte*)(((nint)left) + 4);
						bottom = center;
						topRight = (byte*)(((nint)top) + 4);
						right = (byte*)(((nint)center) + 4);
						bottomRight = right;
					}
				}
				else
				{
					// Single-row image: all three window rows alias row 0. The sum becomes 15c
					// minus three times each side neighbour.
					output = (uint*)(((nint)target) + 4);
					topLeft = (byte*)pixels;
					left = topLeft;
					bottomLeft = left;
					top = (byte*)(((nint)topLeft) + 4);
					center = top;
					bottom = center;
					topRight = (byte*)(((nint)top) + 4);
					right = topRight;
					bottomRight = right;
					for (int col = 0; col < width - 2; col++)
					{
						value = -*topLeft + -*top + -*topRight + -*left + (((*center << 4) + ((*center << 1) - *center))) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
						value = ~(value >> 31) & value;
						mask = 2295 - value >> 31;
						value = (~mask & value | mask & 2295);
						*packedBytes = LookupTables.ClampTable[value];
						*(packedBytes + 1) = *packedBytes;
						*(packedBytes + 2) = *packedBytes;
						*(sbyte*)(packedBytes + 3) = unchecked((sbyte)(~0));
						*output = packed;
						output = (uint*)(((nint)output) + 4);
						topLeft = (byte*)(((nint)topLeft) + 4);
						left = topLeft;
						bottomLeft = left;
						top = (byte*)(((nint)topLeft) + 4);
						center = top;
						bottom = center;
						topRight = (byte*)(((nint)top) + 4);
						right = topRight;
						bottomRight = right;
					}
				}
			}
			// Corners are computed once each, with both missing directions repeated; this needs at
			// least two rows and two columns.
			bool hasCorners = width >= 2 && height >= 2;
			if (hasCorners)
			{
				// Top-left corner: the pixel itself fills five slots, its right and lower
				// neighbours two each, and the diagonal one. This gives 14c - 2R - 2B - D; a
				// centre of 100 with all-zero neighbours gives 1400.
				output = target;
				topLeft = (byte*)pixels;
				left = topLeft;
				bottomLeft = left + (width << 2);
				top = topLeft;
				center = top;
				bottom = bottomLeft;
				topRight = (byte*)(((nint)top) + 4);
				right = topRight;
				bottomRight = (byte*)(((nint)bottom) + 4);
				value = -*topLeft + -*top + -*topRight + -*left + (((*center << 4) + ((*center << 1) - *center))) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
				value = ~(value >> 31) & value;
				mask = 2295 - value >> 31;
				value = (~mask & value | mask & 2295);
				*packedBytes = LookupTables.ClampTable[value];
				*(packedBytes + 1) = *packedBytes;
				*(packedBytes + 2) = *packedBytes;
				*(sbyte*)(packedBytes + 3) = unchecked((sbyte)(~0));
				*output = packed;
				// Top-right corner at target + width - 1, mirrored so the right column repeats the
				// last column.
				output = (uint*)(((nint)(target + width)) - 4);
				topRight = (byte*)(((nint)(pixels + width)) - 4);
				right = topRight;
				bottomRight = right + (width << 2);
				top = topRight;
				center = top;
				bottom = bottomRight;
				topLeft = (byte*)(((nint)top) - 4);
				left = topLeft;
				bottomLeft = (byte*)(((nint)bottom) - 4);
				value = -*topLeft + -*top + -*topRight + -*left + (((*center << 4) + ((*center << 1) - *center))) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
				value = ~(value >> 31) & value;
				mask = 2295 - value >> 31;
				value = (~mask & value | mask & 2295);
				*packedBytes = LookupTables.ClampTable[value];
				*(packedBytes + 1) = *packedBytes;
				*(packedBytes + 2) = *packedBytes;
				*(sbyte*)(packedBytes + 3) = unchecked((sbyte)(~0));
				*output = packed;
				// Bottom-left corner at target + (height-1)*width; the window rows are height-2,
				// height-1 and height-1.
				output = target + width * height - width;
				topLeft = (byte*)(pixels + width * height - (width << 1));
				left = topLeft + (width << 2);
				bottomLeft = left;
				top = topLeft;
				center = left;
				bottom = center;
				topRight = (byte*)(((nint)top) + 4);
				right = (byte*)(((nint)center) + 4);
				bottomRight = right;
				value = -*topLeft + -*top + -*topRight + -*left + (((*center << 4) + ((*center << 1) - *center))) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
				value = ~(value >> 31) & value;
				mask = 2295 - value >> 31;
				value = (~mask & value | mask & 2295);
				*packedBytes = LookupTables.ClampTable[value];
				*(packedBytes + 1) = *packedBytes;
				*(packedBytes + 2) = *packedBytes;
				*(sbyte*)(packedBytes + 3) = unchecked((sbyte)(~0));
				*output = packed;
				// Bottom-right corner is the last pixel, target + width*height - 1.
				output = (uint*)(((nint)(target + width * height)) - 4);
				topRight = (byte*)(((nint)(pixels + width * height - width)) - 4);
				right = topRight + (width << 2);
				bottomRight = right;
				top = topRight;
				center = right;
				bottom = center;
				topLeft = (byte*)(((nint)top) - 4);
				left = (byte*)(((nint)center) - 4);
				bottomLeft = left;
				value = -*topLeft + -*top + -*topRight + -*left + (((*center << 4) + ((*center << 1) - *center))) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
				value = ~(value >> 31) & value;
				mask = 2295 - value >> 31;
				value = (~mask & value | mask & 2295);
				*packedBytes = LookupTables.ClampTable[value];
				*(packedBytes + 1) = *packedBytes;
				*(packedBytes + 2) = *packedBytes;
				*(sbyte*)(packedBytes + 3) = unchecked((sbyte)(~0));
				*output = packed;
			}
			else if (width == 1 && height == 1)
			{
				// 1x1 image: all nine pointers hit the one pixel, so value = 17c - 8c = 9c. Its
				// maximum, 9*255 = 2295, is exactly the clamp limit.
				output = target;
				topLeft = (byte*)pixels;
				left = topLeft;
				bottomLeft = left;
				top = topLeft;
				center = top;
				bottom = center;
				topRight = top;
				right = topRight;
				bottomRight = right;
				value = -*topLeft + -*top + -*topRight + -*left + (((*center << 4) + ((*center << 1) - *center))) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
				value = ~(value >> 31) & value;
				mask = 2295 - value >> 31;
				value = (~mask & value | mask & 2295);
				*packedBytes = LookupTables.ClampTable[value];
				*(packedBytes + 1) = *packedBytes;
				*(packedBytes + 2) = *packedBytes;
				*(sbyte*)(packedBytes + 3) = unchecked((sbyte)(~0));
				*output = packed;
			}
			else if (width == 1)
			{
				// Single column with height of at least 2: only the first and last pixels are
				// written here, since any middle rows came from the single-column pass. The top
				// pixel gets 12c minus three times the pixel below.
				output = target;
				topLeft = (byte*)pixels;
				left = topLeft;
				bottomLeft = (byte*)(((nint)left) + 4);
				top = topLeft;
				center = top;
				bottom = bottomLeft;
				topRight = top;
				right = topRight;
				bottomRight = bottom;
				value = -*topLeft + -*top + -*topRight + -*left + (((*center << 4) + ((*center << 1) - *center))) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
				value = ~(value >> 31) & value;
				mask = 2295 - value >> 31;
				value = (~mask & value | mask & 2295);
				*packedBytes = LookupTables.ClampTable[value];
				*(packedBytes + 1) = *packedBytes;
				*(packedBytes + 2) = *packedBytes;
				*(sbyte*)(packedBytes + 3) = unchecked((sbyte)(~0));
				*output = packed;
				// Last pixel of the column: topLeft is row height-2, and the other pointers sit on
				// row height-1.
				output = target + width * height - width;
				topLeft = (byte*)(pixels + width * height - (width << 1));
				left = (byte*)(((nint)topLeft) + 4);
				bottomLeft = left;
				top = topLeft;
				center = left;
				bottom = center;
				topRight = top;
				right = center;
				bottomRight = right;
				value = -*topLeft + -*top + -*topRight + -*left + (((*center << 4) + ((*center << 1) - *center))) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
				value = ~(value >> 31) & value;
				mask = 2295 - value >> 31;
				value = (~mask & value | mask & 2295);
				*packedBytes = LookupTables.ClampTable[value];
				*(packedBytes + 1) = *packedBytes;
				*(packedBytes + 2) = *packedBytes;
				*(sbyte*)(packedBytes + 3) = unchecked((sbyte)(~0));
				*output = packed;
			}
			else
			{
				// Single row with at least two columns: only the two end pixels are written here,
				// since the middle came from the single-row pass.
				output = target;
				topLeft = (byte*)pixels;
				left = topLeft;
				bottomLeft = left;
				top = topLeft;
				center = top;
				bottom = center;
				topRight = (byte*)(((nint)top) + 4);
				right = topRight;
				bottomRight = right;
				value = -*topLeft + -*top + -*topRight + -*left + (((*center << 4) + ((*center << 1) - *center))) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
				value = ~(value >> 31) & value;
				mask = 2295 - value >> 31;
				value = (~mask & value | mask & 2295);
				*packedBytes = LookupTables.ClampTable[value];
				*(packedBytes + 1) = *packedBytes;
				*(packedBytes + 2) = *packedBytes;
				*(sbyte*)(packedBytes + 3) = unchecked((sbyte)(~0));
				*output = packed;
				// Right end at target + width - 1, with its left neighbour at pixels + width - 2.
				output = (uint*)(((nint)((target + width))) - 4);
				topRight = (byte*)(((nint)((pixels + width))) - 4);
				right = topRight;
				bottomRight = right;
				top = topRight;
				center = top;
				bottom = center;
				topLeft = (byte*)(((nint)top) - 4);
				left = topLeft;
				bottomLeft = left;
				value = -*topLeft + -*top + -*topRight + -*left + (((*center << 4) + ((*center << 1) - *center))) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
				value = ~(value >> 31) & value;
				mask = 2295 - value >> 31;
				value = (~mask & value | mask & 2295);
				*packedBytes = LookupTables.ClampTable[value];
				*(packedBytes + 1) = *packedBytes;
				*(packedBytes + 2) = *packedBytes;
				*(sbyte*)(packedBytes + 3) = unchecked((sbyte)(~0));
				*output = packed;
			}
			// Results are copied into pixels when copyBack is set, and also whenever scratch
			// memory was used, since that memory is released just below.
			bool copyResult = copyBack || tempBuffer != null;
			if (copyResult)
			{
				for (int i = 0; i < pixelCount; i++)
				{
					pixels[i] = target[i];
				}
			}
			// The success path releases the scratch memory and clears the reference.
			if (tempBuffer != null)
			{
				tempBuffer.Dispose();
				tempBuffer = null;
			}
		}
		catch (System.Exception ex)
		{
			// Any failure inside the try, including EmptyFault from a failed allocation, releases
			// the scratch memory and is rethrown wrapped in FormatFault.
			if (tempBuffer != null)
			{
				tempBuffer.Dispose();
				tempBuffer = null;
			}
			throw new FormatFault((object)ex);
		}
	}

	/// <summary>
	/// Routes a mode from 0 to 2 to a filter routine and passes all image arguments through
	/// unchanged.
	/// </summary>
	private static unsafe void DispatchKernelFilter(int mode, int width, int height, uint* pixels, uint* buffer, bool copyBack)
	{
		// Out-of-range modes are rejected before the switch, so the caller gets IndexFault for
		// them.
		if (mode < 0 || mode > 2)
		{
			throw new IndexFault();
		}
		int selected = mode;
		switch (selected)
		{
		// Modes 0 and 1 share the same routine.
		case 0:
		case 1:
			ApplySharpen2(width, height, pixels, buffer, copyBack);
			break;
		case 2:
			// Mode 2 runs the 3x3 filter defined above.
			ApplyKernelFilter(width, height, pixels, buffer, copyBack);
			break;
		default:
			throw new LimitFault();
		}
	}
}
