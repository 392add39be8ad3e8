/*
 * Runs a weighted 3x3 kernel (centre weight 16, each of the eight neighbours -1) over a
 * width-by-height image of 32-bit pixels. It reads only the first byte of each source pixel and
 * writes every result into a separate target buffer. ApplyLaplacianFilter does the interior first,
 * then the left and right columns, the top and bottom rows, and last the corners or the
 * one-pixel-wide or one-pixel-high cases, substituting the nearest edge pixel for any neighbour
 * outside the image. Each response is clamped to 0..2040, mapped through
 * ImageLookupTables.Step8Table and stored as three equal bytes plus 0xFF. The target is the
 * caller's scratch buffer or a pooled block, copied back over the source on request or whenever
 * pooled; DispatchFilter selects this filter or DetectEdges by an integer kind.
 */
using System;

sealed partial class EdgeFilter {
	/// <summary>
	/// Source must hold width*height pixels and stay unchanged during the run, because neighbours
	/// are always read from source while results go to the target; a non-null scratch must hold at
	/// least width*height pixels and be distinct from source, or later pixels would see already
	/// filtered neighbours. With scratch supplied and copyBack false, the result is left only in
	/// scratch.
	/// </summary>
	static unsafe void ApplyLaplacianFilter(int width, int height, uint* source, uint* scratch, bool copyBack) {
		int pixelCount;
		// Assembly buffer: its four bytes are written one at a time through pixelBytes, then the
		// whole value is stored into the target in one write.
		uint pixel = 0u;
		byte* pixelBytes;
		uint* dest;
		// Either 0 or -1 (all bits set), used to cap the sum without a branch.
		int overflowMask;
		byte* center;
		byte* top;
		byte* bottom;
		byte* left;
		byte* topLeft;
		byte* bottomLeft;
		byte* right;
		byte* topRight;
		byte* bottomRight;
		int sum;
		PooledBlock block = null;
		uint* target;
		// These checks run before the try, so the caller receives InvalidArgumentException
		// directly, while failures inside the try arrive wrapped in LookupMissException.
		if (width < 1) {
			throw new InvalidArgumentException();
		}
		if (height < 1) {
			throw new InvalidArgumentException();
		}
		if ((nuint)(nint)source == 0u) {
			throw new InvalidArgumentException();
		}
		try {
			{
				pixelCount = width * height;
				if ((nuint)(nint)scratch == 0u) {
					// Byte size rounded up to a multiple of 4096; for example 100x100 pixels needs
					// 40000 bytes, 40000>>12<<12 is 36864, which differs, so 36864+4096 = 40960
					// bytes are requested.
					block = BlockAllocator.AllocateStandardBytes(pixelCount << 2 >> 12 << 12 == pixelCount << 2 ? (pixelCount << 2) : ((pixelCount << 2 >> 12 << 12) + 4096), false);
					if (block == null) {
						// Thrown inside the try, so the catch wraps it; block is still null there,
						// so nothing is disposed.
						throw new AbortException();
					}
					target = (uint*)block.baseAddress;
				} else {
					target = scratch;
				}
				pixelBytes = (byte*)(&pixel);
				// Interior pass, only when a full 3x3 window exists around some pixel; narrower or
				// shorter images get all their pixels from the edge passes below.
				if (width >= 3 && height >= 3) {
					// Starts at row 1, column 1, that is target + width + 1 pixels.
					dest = (uint*)((nint)(target + width) + 4);
					// The nine pointers form a 3x3 window of byte addresses: left column at rows
					// 0, 1, 2 of source, middle column one pixel (4 bytes) to the right, right
					// column two pixels to the right.
					topLeft = (byte*)source;
					left = (byte*)(nint)topLeft + (width << 2);
					bottomLeft = (byte*)(nint)left + (width << 2);
					top = (byte*)(nint)topLeft + 4;
					center = (byte*)(nint)left + 4;
					bottom = (byte*)(nint)bottomLeft + 4;
					topRight = (byte*)(nint)top + 4;
					right = (byte*)(nint)center + 4;
					bottomRight = (byte*)(nint)bottom + 4;
					for (int y = 0; y < height - 2; y++) {
						for (int x = 0; x < width - 2; x++) {
							// Example: a flat area of value 100 gives 16*100 - 8*100 = 800; any
							// flat area of value v gives 8v.
							sum = -*topLeft + -*top + -*topRight + -*left + (*center << 4) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
							// Clamps negatives to 0 without branching: for a negative sum, sum>>31
							// is -1, so the result is ~sum & sum = 0; for a non-negative sum,
							// sum>>31 is 0 and sum is kept.
							sum = ((sum >> 31) ^ sum) & sum;
							// -1 exactly when sum exceeds 2040 (8*255, the response of a flat area
							// at full value), otherwise 0.
							overflowMask = 2040 - sum >> 31;
							// Keeps sum when the mask is 0, else replaces it with 0x7f8 = 2040;
							// e.g. centre 255 with all neighbours 0 gives 4080, stored as 2040, so
							// the table index always lies in 0..2040.
							sum = (((int)((uint)sum & (uint)(~overflowMask))) | (overflowMask & 0x7f8));
							*pixelBytes = ImageLookupTables.Step8Table[sum];
							*((byte*)(nint)pixelBytes + 1) = *pixelBytes;
							*((byte*)(nint)pixelBytes + 2) = *pixelBytes;
							*((sbyte*)(nint)pixelBytes + 3) = unchecked((sbyte)byte.MaxValue);
							*dest = pixel;
							// Every window pointer moves one pixel right in step with dest.
							dest = (uint*)(nint)dest + 1;
							topLeft = (byte*)(nint)topLeft + 4;
							left = (byte*)(nint)left + 4;
							bottomLeft = (byte*)(nint)bottomLeft + 4;
							top = (byte*)(nint)top + 4;
							center = (byte*)(nint)center + 4;
							bottom = (byte*)(nint)bottom + 4;
							topRight = (byte*)(nint)topRight + 4;
							right = (byte*)(nint)right + 4;
							bottomRight = (byte*)(nint)bottomRight + 4;
						}
						// At row end the window's right column sits at the last pixel, so skipping
						// 2 pixels (8 bytes) passes the right border and the next row's left
						// border, landing at column 1 of the next row.
						dest = (uint*)(nint)dest + 2;
						topLeft = (byte*)(nint)topLeft + 8;
						left = (byte*)(nint)left + 8;
						bottomLeft = (byte*)(nint)bottomLeft + 8;
						top = (byte*)(nint)top + 8;
						center = (byte*)(nint)center + 8;
						bottom = (byte*)(nint)bottom + 8;
						topRight = (byte*)(nint)topRight + 8;
						right = (byte*)(nint)right + 8;
						bottomRight = (byte*)(nint)bottomRight + 8;
					}
				}
				// Left and right columns for rows 1..height-2; the top and bottom rows are handled
				// by the corner code.
				if (height >= 3) {
					if (width >= 2) {
						// Row 1, column 0; the left neighbours reuse the centre column,
						// replicating the edge pixel.
						dest = target + width;
						topLeft = (byte*)source;
						left = (byte*)(nint)topLeft + (width << 2);
						bottomLeft = (byte*)(nint)left + (width << 2);
						top = topLeft;
						center = left;
						bottom = bottomLeft;
						topRight = (byte*)(nint)top + 4;
						right = (byte*)(nint)center + 4;
						bottomRight = (byte*)(nint)bottom + 4;
						for (int row = 0; row < height - 2; row++) {
							sum = -*topLeft + -*top + -*topRight + -*left + (*center << 4) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
							sum = ((sum >> 31) ^ sum) & sum;
							overflowMask = 2040 - sum >> 31;
							sum = (((int)((uint)sum & (uint)(~overflowMask))) | (overflowMask & 0x7f8));
							*pixelBytes = ImageLookupTables.Step8Table[sum];
							*((byte*)(nint)pixelBytes + 1) = *pixelBytes;
							*((byte*)(nint)pixelBytes + 2) = *pixelBytes;
							*((sbyte*)(nint)pixelBytes + 3) = unchecked((sbyte)byte.MaxValue);
							*dest = pixel;
							// Moving one whole row down: width pixels in dest, width*4 bytes in
							// source.
							dest += width;
							topLeft += width << 2;
							left += width << 2;
							bottomLeft += width << 2;
							top = topLeft;
							center = left;
							bottom = bottomLeft;
							topRight = (byte*)(nint)top + 4;
							right = (byte*)(nint)center + 4;
							bottomRight = (byte*)(nint)bottom + 4;
						}
						// Row 1, last column (index 2*width - 1); here the right neighbours reuse
						// the centre column.
						dest = target + (width << 1) - 1;
						topRight = (byte*)(source + width - 1);
						right = (byte*)(nint)topRight + (width << 2);
						bottomRight = (byte*)(nint)right + (width << 2);
						top = topRight;
						center = right;
						bottom = bottomRight;
						topLeft = (byte*)(nint)top - 4;
						left = (byte*)(nint)center - 4;
						bottomLeft = (byte*)(nint)bottom - 4;
						for (int row = 0; row < height - 2; row++) {
							sum = -*topLeft + -*top + -*topRight + -*left + (*center << 4) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
							sum = ((sum >> 31) ^ sum) & sum;
							overflowMask = 2040 - sum >> 31;
							sum = (((int)((uint)sum & (uint)(~overflowMask))) | (overflowMask & 0x7f8));
							*pixelBytes = ImageLookupTables.Step8Table[sum];
							*((byte*)(nint)pixelBytes + 1) = *pixelBytes;
							*((byte*)(nint)pixelBytes + 2) = *pixelBytes;
							*((sbyte*)(nint)pixelBytes + 3) = unchecked((sbyte)byte.MaxValue);
							*dest = pixel;
							dest += width;
							topRight += width << 2;
							right += width << 2;
							bottomRight += width << 2;
							top = topRight;
							center = right;
							bottom = bottomRight;
							topLeft = (byte*)(nint)top - 4;
							left = (byte*)(nint)center - 4;
							bottomLeft = (byte*)(nint)bottom - 4;
						}
					} else {
						// Width is 1, so index 1 is row 1 and a 4-byte step moves down one row;
						// all three window columns are the same single column.
						dest = target + 1;
						topLeft = (byte*)source;
						left = (byte*)(nint)topLeft + 4;
						bottomLeft = (byte*)(nint)left + 4;
						top = topLeft;
						center = left;
						bottom = bottomLeft;
						topRight = top;
						right = center;
						bottomRight = bottom;
						for (int row = 0; row < height - 2; row++) {
							sum = -*topLeft + -*top + -*topRight + -*left + (*center << 4) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
							sum = ((sum >> 31) ^ sum) & sum;
							overflowMask = 2040 - sum >> 31;
							sum = (((int)((uint)sum & (uint)(~overflowMask))) | (overflowMask & 0x7f8));
							*pixelBytes = ImageLookupTables.Step8Table[sum];
							*((byte*)(nint)pixelBytes + 1) = *pixelBytes;
							*((byte*)(nint)pixelBytes + 2) = *pixelBytes;
							*((sbyte*)(nint)pixelBytes + 3) = unchecked((sbyte)byte.MaxValue);
							*dest = pixel;
							dest = (uint*)(nint)dest + 1;
							topLeft = (byte*)(nint)topLeft + 4;
							left = (byte*)(nint)left + 4;
							bottomLeft = (byte*)(nint)bottomLeft + 4;
							top = topLeft;
							center = left;
							bottom = bottomLeft;
							topRight = top;
							right = center;
							bottomRight = bottom;
						}
					}
				}
				// Top and bottom rows for columns 1..width-2.
				if (width >= 3) {
					if (height >= 2) {
						// Top row, column 1; the upper neighbours reuse row 0 itself.
						dest = target + 1;
						topLeft = (byte*)source;
						left = topLeft;
						bottomLeft = (byte*)(nint)left + (width << 2);
						top = (byte*)(nint)topLeft + 4;
						center = top;
						bottom = (byte*)(nint)bottomLeft + 4;
						topRight = (byte*)(nint)top + 4;
						right = topRight;
						bottomRight = (byte*)(nint)bottom + 4;
						for (int column = 0; column < width - 2; column++) {
							sum = -*topLeft + -*top + -*topRight + -*left + (*center << 4) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
							sum = ((sum >> 31) ^ sum) & sum;
							overflowMask = 2040 - sum >> 31;
							sum = (((int)((uint)sum & (uint)(~overflowMask))) | (overflowMask & 0x7f8));
							*pixelBytes = ImageLookupTables.Step8Table[sum];
							*((byte*)(nint)pixelBytes + 1) = *pixelBytes;
							*((byte*)(nint)pixelBytes + 2) = *pixelBytes;
							*((sbyte*)(nint)pixelBytes + 3) = unchecked((sbyte)byte.MaxValue);
							*dest = pixel;
							dest = (uint*)(nint)dest + 1;
							topLeft = (byte*)(nint)topLeft + 4;
							left = topLeft;
							bottomLeft = (byte*)(nint)bottomLeft + 4;
							top = (byte*)(nint)topLeft + 4;
							center = top;
							bottom = (byte*)(nint)bottomLeft + 4;
							topRight = (byte*)(nint)top + 4;
							right = topRight;
							bottomRight = (byte*)(nint)bottom + 4;
						}
						// Bottom row, column 1, at index (height-1)*width + 1; e.g. width 4,
						// height 3 gives 1 + 12 - 4 = 9, row 2 column 1.
						dest = target + 1 + width * height - width;
						// Window's top row is row height-2; the lower neighbours reuse the bottom
						// row.
						topLeft = (byte*)(source + width * height - (width << 1));
						left = (byte*)(nint)topLeft + (width << 2);
						bottomLeft = left;
						top = (byte*)(nint)topLeft + 4;
						center = (byte*)(nint)left + 4;
						bottom = center;
						topRight = (byte*)(nint)top + 4;
						right = (byte*)(nint)center + 4;
						bottomRight = right;
						for (int column = 0; column < width - 2; column++) {
							sum = -*topLeft + -*top + -*topRight + -*left + (*center << 4) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
							sum = ((sum >> 31) ^ sum) & sum;
							overflowMask = 2040 - sum >> 31;
							sum = (((int)((uint)sum & (uint)(~overflowMask))) | (overflowMask & 0x7f8));
							*pixelBytes = ImageLookupTables.Step8Table[sum];
							*((byte*)(nint)pixelBytes + 1) = *pixelBytes;
							*((byte*)(nint)pixelBytes + 2) = *pixelBytes;
							*((sbyte*)(nint)pixelBytes + 3) = unchecked((sbyte)byte.MaxValue);
							*dest = pixel;
							dest = (uint*)(nint)dest + 1;
							topLeft = (byte*)(nint)topLeft + 4;
							left = (byte*)(nint)left + 4;
							bottomLeft = left;
							top = (byte*)(nint)topLeft + 4;
							center = (byte*)(nint)left + 4;
							bottom = center;
							topRight = (byte*)(nint)top + 4;
							right = (byte*)(nint)center + 4;
							bottomRight = right;
						}
					} else {
						// Height is 1, so all three window rows collapse onto row 0.
						dest = target + 1;
						topLeft = (byte*)source;
						left = topLeft;
						bottomLeft = left;
						top = (byte*)(nint)topLeft + 4;
						center = top;
						bottom = center;
						topRight = (byte*)(nint)top + 4;
						right = topRight;
						bottomRight = right;
						for (int column = 0; column < width - 2; column++) {
							sum = -*topLeft + -*top + -*topRight + -*left + (*center << 4) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
							sum = ((sum >> 31) ^ sum) & sum;
							overflowMask = 2040 - sum >> 31;
							sum = (((int)((uint)sum & (uint)(~overflowMask))) | (overflowMask & 0x7f8));
							*pixelBytes = ImageLookupTables.Step8Table[sum];
							*((byte*)(nint)pixelBytes + 1) = *pixelBytes;
							*((byte*)(nint)pixelBytes + 2) = *pixelBytes;
							*((sbyte*)(nint)pixelBytes + 3) = unchecked((sbyte)byte.MaxValue);
							*dest = pixel;
							dest = (uint*)(nint)dest + 1;
							topLeft = (byte*)(nint)topLeft + 4;
							left = topLeft;
							bottomLeft = left;
							top = (byte*)(nint)topLeft + 4;
							center = top;
							bottom = center;
							topRight = (byte*)(nint)top + 4;
							right = topRight;
							bottomRight = right;
						}
					}
				}
				// Four corners, each needing replication on two sides; reached when both sides are
				// at least 2.
				if (width >= 2 && height >= 2) {
					dest = target;
					topLeft = (byte*)source;
					left = topLeft;
					bottomLeft = (byte*)(nint)left + (width << 2);
					top = topLeft;
					center = top;
					bottom = bottomLeft;
					topRight = (byte*)(nint)top + 4;
					right = topRight;
					bottomRight = (byte*)(nint)bottom + 4;
					sum = -*topLeft + -*top + -*topRight + -*left + (*center << 4) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
					sum = ((sum >> 31) ^ sum) & sum;
					overflowMask = 2040 - sum >> 31;
					sum = (((int)((uint)sum & (uint)(~overflowMask))) | (overflowMask & 0x7f8));
					*pixelBytes = ImageLookupTables.Step8Table[sum];
					*((byte*)(nint)pixelBytes + 1) = *pixelBytes;
					*((byte*)(nint)pixelBytes + 2) = *pixelBytes;
					*((sbyte*)(nint)pixelBytes + 3) = unchecked((sbyte)byte.MaxValue);
					*dest = pixel;
					// Top-right corner at index width-1; the right neighbours and upper neighbours
					// reuse the corner's own column and row.
					dest = target + width - 1;
					topRight = (byte*)(source + width - 1);
					right = topRight;
					bottomRight = (byte*)(nint)right + (width << 2);
					top = topRight;
					center = top;
					bottom = bottomRight;
					topLeft = (byte*)(nint)top - 4;
					left = topLeft;
					bottomLeft = (byte*)(nint)bottom - 4;
					sum = -*topLeft + -*top + -*topRight + -*left + (*center << 4) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
					sum = ((sum >> 31) ^ sum) & sum;
					overflowMask = 2040 - sum >> 31;
					sum = (((int)((uint)sum & (uint)(~overflowMask))) | (overflowMask & 0x7f8));
					*pixelBytes = ImageLookupTables.Step8Table[sum];
					*((byte*)(nint)pixelBytes + 1) = *pixelBytes;
					*((byte*)(nint)pixelBytes + 2) = *pixelBytes;
					*((sbyte*)(nint)pixelBytes + 3) = unchecked((sbyte)byte.MaxValue);
					*dest = pixel;
					// Bottom-left corner at index (height-1)*width, with the window's top row at
					// row height-2.
					dest = target + width * height - width;
					topLeft = (byte*)(source + width * height - (width << 1));
					left = (byte*)(nint)topLeft + (width << 2);
					bottomLeft = left;
					top = topLeft;
					center = left;
					bottom = center;
					topRight = (byte*)(nint)top + 4;
					right = (byte*)(nint)center + 4;
					bottomRight = right;
					sum = -*topLeft + -*top + -*topRight + -*left + (*center << 4) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
					sum = ((sum >> 31) ^ sum) & sum;
					overflowMask = 2040 - sum >> 31;
					sum = (((int)((uint)sum & (uint)(~overflowMask))) | (overflowMask & 0x7f8));
					*pixelBytes = ImageLookupTables.Step8Table[sum];
					*((byte*)(nint)pixelBytes + 1) = *pixelBytes;
					*((byte*)(nint)pixelBytes + 2) = *pixelBytes;
					*((sbyte*)(nint)pixelBytes + 3) = unchecked((sbyte)byte.MaxValue);
					*dest = pixel;
					// Bottom-right corner, the last pixel; topRight starts one row above it at
					// index (height-1)*width - 1.
					dest = target + width * height - 1;
					topRight = (byte*)(source + width * height - width - 1);
					right = (byte*)(nint)topRight + (width << 2);
					bottomRight = right;
					top = topRight;
					center = right;
					bottom = center;
					topLeft = (byte*)(nint)top - 4;
					left = (byte*)(nint)center - 4;
					bottomLeft = left;
					sum = -*topLeft + -*top + -*topRight + -*left + (*center << 4) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
					sum = ((sum >> 31) ^ sum) & sum;
					overflowMask = 2040 - sum >> 31;
					sum = (((int)((uint)sum & (uint)(~overflowMask))) | (overflowMask & 0x7f8));
					*pixelBytes = ImageLookupTables.Step8Table[sum];
					*((byte*)(nint)pixelBytes + 1) = *pixelBytes;
					*((byte*)(nint)pixelBytes + 2) = *pixelBytes;
					*((sbyte*)(nint)pixelBytes + 3) = unchecked((sbyte)byte.MaxValue);
					*dest = pixel;
				} else if (width == 1 && height == 1) {
					// Single pixel: all nine pointers name it, so sum is 16v - 8v = 8v, e.g. 255
					// gives exactly 2040.
					dest = target;
					topLeft = (byte*)source;
					left = topLeft;
					bottomLeft = left;
					top = topLeft;
					center = top;
					bottom = center;
					topRight = top;
					right = topRight;
					bottomRight = right;
					sum = -*topLeft + -*top + -*topRight + -*left + (*center << 4) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
					sum = ((sum >> 31) ^ sum) & sum;
					overflowMask = 2040 - sum >> 31;
					sum = (((int)((uint)sum & (uint)(~overflowMask))) | (overflowMask & 0x7f8));
					*pixelBytes = ImageLookupTables.Step8Table[sum];
					*((byte*)(nint)pixelBytes + 1) = *pixelBytes;
					*((byte*)(nint)pixelBytes + 2) = *pixelBytes;
					*((sbyte*)(nint)pixelBytes + 3) = unchecked((sbyte)byte.MaxValue);
					*dest = pixel;
				} else if (width == 1) {
					// Width 1 with height at least 2: top pixel, with its lower neighbours one
					// pixel (one row) further on.
					dest = target;
					topLeft = (byte*)source;
					left = topLeft;
					bottomLeft = left + 4;
					top = topLeft;
					center = top;
					bottom = bottomLeft;
					topRight = top;
					right = topRight;
					bottomRight = bottom;
					sum = -*topLeft + -*top + -*topRight + -*left + (*center << 4) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
					sum = ((sum >> 31) ^ sum) & sum;
					overflowMask = 2040 - sum >> 31;
					sum = (((int)((uint)sum & (uint)(~overflowMask))) | (overflowMask & 0x7f8));
					*pixelBytes = ImageLookupTables.Step8Table[sum];
					*((byte*)(nint)pixelBytes + 1) = *pixelBytes;
					*((byte*)(nint)pixelBytes + 2) = *pixelBytes;
					*((sbyte*)(nint)pixelBytes + 3) = unchecked((sbyte)byte.MaxValue);
					*dest = pixel;
					// Bottom pixel at index height-1; topLeft points to row height-2 and the lower
					// neighbours reuse the bottom pixel.
					dest = target + width * height - width;
					topLeft = (byte*)(source + width * height - (width << 1));
					left = (byte*)(nint)topLeft + 4;
					bottomLeft = left;
					top = topLeft;
					center = left;
					bottom = center;
					topRight = top;
					right = center;
					bottomRight = right;
					sum = -*topLeft + -*top + -*topRight + -*left + (*center << 4) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
					sum = ((sum >> 31) ^ sum) & sum;
					overflowMask = 2040 - sum >> 31;
					sum = (((int)((uint)sum & (uint)(~overflowMask))) | (overflowMask & 0x7f8));
					*pixelBytes = ImageLookupTables.Step8Table[sum];
					*((byte*)(nint)pixelBytes + 1) = *pixelBytes;
					*((byte*)(nint)pixelBytes + 2) = *pixelBytes;
					*((sbyte*)(nint)pixelBytes + 3) = unchecked((sbyte)byte.MaxValue);
					*dest = pixel;
				} else {
					// Height 1 with width at least 2: left end, with the left neighbours reusing
					// it.
					dest = target;
					topLeft = (byte*)source;
					left = topLeft;
					bottomLeft = left;
					top = topLeft;
					center = top;
					bottom = center;
					topRight = (byte*)(nint)top + 4;
					right = topRight;
					bottomRight = right;
					sum = -*topLeft + -*top + -*topRight + -*left + (*center << 4) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
					sum = ((sum >> 31) ^ sum) & sum;
					overflowMask = 2040 - sum >> 31;
					sum = (((int)((uint)sum & (uint)(~overflowMask))) | (overflowMask & 0x7f8));
					*pixelBytes = ImageLookupTables.Step8Table[sum];
					*((byte*)(nint)pixelBytes + 1) = *pixelBytes;
					*((byte*)(nint)pixelBytes + 2) = *pixelBytes;
					*((sbyte*)(nint)pixelBytes + 3) = unchecked((sbyte)byte.MaxValue);
					*dest = pixel;
					// Right end at index width-1, with the right neighbours reusing it.
					dest = target + width - 1;
					topRight = (byte*)(source + width - 1);
					right = topRight;
					bottomRight = right;
					top = topRight;
					center = top;
					bottom = center;
					topLeft = (byte*)(nint)top - 4;
					left = topLeft;
					bottomLeft = left;
					sum = -*topLeft + -*top + -*topRight + -*left + (*center << 4) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
					sum = ((sum >> 31) ^ sum) & sum;
					overflowMask = 2040 - sum >> 31;
					sum = (((int)((uint)sum & (uint)(~overflowMask))) | (overflowMask & 0x7f8));
					*pixelBytes = ImageLookupTables.Step8Table[sum];
					*((byte*)(nint)pixelBytes + 1) = *pixelBytes;
					*((byte*)(nint)pixelBytes + 2) = *pixelBytes;
					*((sbyte*)(nint)pixelBytes + 3) = unchecked((sbyte)byte.MaxValue);
					*dest = pixel;
				}
				// A pooled block is released just below, so its contents must reach source first;
				// with caller scratch the copy happens only when copyBack is set.
				if (copyBack || block != null) {
					for (int i = 0; i < pixelCount; i++) {
						source[i] = target[i];
					}
				}
				// Cleared after release so the catch cannot dispose it a second time.
				if (block != null) {
					block.Dispose();
					block = null;
				}
			}
		} catch (Exception ex) {
			// Releases the pooled block on any failure, then rethrows the cause wrapped in
			// LookupMissException.
			if (block != null) {
				block.Dispose();
				block = null;
			}
			throw new LookupMissException(ex);
		}
	}

	/// <summary>
	/// Kinds 0 and 1 both call DetectEdges with identical arguments, kind 2 runs
	/// ApplyLaplacianFilter, and any kind outside 0..2 throws InvalidArgumentException before the
	/// switch is reached.
	/// </summary>
	static unsafe void DispatchFilter(int filterKind, int width, int height, uint* source, uint* scratch, bool copyBack) {
		if (filterKind >= 0 && filterKind <= 2) {
			int kind = filterKind;
			switch (kind) {
				case 0:
					DetectEdges(width, height, source, scratch, copyBack);
					break;
				case 1:
					DetectEdges(width, height, source, scratch, copyBack);
					break;
				case 2:
					ApplyLaplacianFilter(width, height, source, scratch, copyBack);
					break;
				default:
					throw new InvalidStateException();
			}
			return;
		}
		throw new InvalidArgumentException();
	}
}
