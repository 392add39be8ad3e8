/*
 * Computes a 3×3 filter over an image of 4-byte pixels. Each pixel's first three bytes are
 * weighted by 15, its eight neighbours are subtracted, and the clamped sum is mapped through
 * ImageLookupTables.Step7Table. ApplySobelEdges walks nine byte pointers over the source in
 * separate passes: interior, left and right columns, top and bottom rows, then corners. Any
 * neighbour outside the image is pointed at the nearest edge pixel, and FilterPixel is called once
 * per output pixel. Results go to target, or to a pooled block that is copied back into source and
 * then released.
 */
using System;

internal sealed partial class EdgeFilter
{
	/// <summary>
	/// Reads neighbours from source and writes results through buffer. Source must hold
	/// width*height pixels of four bytes each, and a non-null target must have room for as many.
	/// </summary>
	private unsafe static void ApplySobelEdges(int width, int height, uint* source, uint* target, bool copyBack)
	{
		int pixelCount = 0;
		int rowBytes = 0;
		uint* output = null;
		byte* topLeft = null;
		byte* top = null;
		byte* topRight = null;
		byte* left = null;
		byte* center = null;
		byte* right = null;
		byte* bottomLeft = null;
		byte* bottom = null;
		byte* bottomRight = null;
		PooledBlock block = null;
		uint* buffer = null;
		// These checks sit outside the try, so their exceptions reach the caller unwrapped.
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
			pixelCount = width * height;
			rowBytes = width << 2;
			if (target == null)
			{
				// The byte size is rounded up to a multiple of 4096: 1000 pixels need 4000 bytes
				// and get 4096, while 1024 pixels need exactly 4096 and get no more.
				block = BlockAllocator.AllocateStandardBytes((pixelCount << 2) >> 12 << 12 == pixelCount << 2 ? (pixelCount << 2) : ((pixelCount << 2) >> 12 << 12) + 4096, false);
				if (block == null)
				{
					// Thrown inside the try, so the caller receives it wrapped in
					// LookupMissException.
					throw new AbortException();
				}
				buffer = (uint*)block.baseAddress;
			}
			else
			{
				buffer = target;
			}
			// Interior pass: each of the nine pointers addresses one neighbour, and all of them
			// advance together by 4 bytes per pixel.
			if (width >= 3 && height >= 3)
			{
				// Starts at row 1, column 1, the first pixel with a full neighbourhood.
				output = buffer + width + 1;
				topLeft = (byte*)source;
				left = topLeft + rowBytes;
				bottomLeft = left + rowBytes;
				top = topLeft + 4;
				center = left + 4;
				bottom = bottomLeft + 4;
				topRight = top + 4;
				right = center + 4;
				bottomRight = bottom + 4;
				for (int y = 0; y < height - 2; y++)
				{
					for (int x = 0; x < width - 2; x++)
					{
						*output = FilterPixel(topLeft, top, topRight, left, center, right, bottomLeft, bottom, bottomRight);
						output++;
						topLeft += 4;
						left += 4;
						bottomLeft += 4;
						top += 4;
						center += 4;
						bottom += 4;
						topRight += 4;
						right += 4;
						bottomRight += 4;
					}
					// Skips the right border pixel of this row and the left border pixel of the
					// next. With width 5, three interior pixels plus these two advance exactly one
					// row.
					output += 2;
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
			if (height >= 3)
			{
				// Left and right columns for rows 1 to height-2; the missing outer column is
				// replaced by the pixel's own column.
				if (width >= 2)
				{
					// Column 0 of row 1, where the left neighbours are the centre column itself.
					output = buffer + width;
					topLeft = (byte*)source;
					left = topLeft + rowBytes;
					bottomLeft = left + rowBytes;
					top = topLeft;
					center = left;
					bottom = bottomLeft;
					topRight = top + 4;
					right = center + 4;
					bottomRight = bottom + 4;
					for (int y = 0; y < height - 2; y++)
					{
						*output = FilterPixel(topLeft, top, topRight, left, center, right, bottomLeft, bottom, bottomRight);
						output += width;
						topLeft += rowBytes;
						left += rowBytes;
						bottomLeft += rowBytes;
						top = topLeft;
						center = left;
						bottom = bottomLeft;
						topRight = top + 4;
						right = center + 4;
						bottomRight = bottom + 4;
					}
					// Last pixel of row 1; the neighbours to the right reuse the last column.
					output = buffer + (width << 1) - 1;
					topRight = (byte*)(source + width - 1);
					right = topRight + rowBytes;
					bottomRight = right + rowBytes;
					top = topRight;
					center = right;
					bottom = bottomRight;
					topLeft = top - 4;
					left = center - 4;
					bottomLeft = bottom - 4;
					for (int y = 0; y < height - 2; y++)
					{
						*output = FilterPixel(topLeft, top, topRight, left, center, right, bottomLeft, bottom, bottomRight);
						output += width;
						topRight += rowBytes;
						right += rowBytes;
						bottomRight += rowBytes;
						top = topRight;
						center = right;
						bottom = bottomRight;
						topLeft = top - 4;
						left = center - 4;
						bottomLeft = bottom - 4;
					}
				}
				else
				{
					// Single-column image: rows are only 4 bytes apart, so each pointer steps one
					// pixel, and every left and right neighbour is the centre column itself.
					output = buffer + 1;
					topLeft = (byte*)source;
					left = topLeft + 4;
					bottomLeft = left + 4;
					top = topLeft;
					center = left;
					bottom = bottomLeft;
					topRight = top;
					right = center;
					bottomRight = bottom;
					for (int y = 0; y < height - 2; y++)
					{
						*output = FilterPixel(topLeft, top, topRight, left, center, right, bottomLeft, bottom, bottomRight);
						output++;
						topLeft += 4;
						left += 4;
						bottomLeft += 4;
						top = topLeft;
						center = left;
						bottom = bottomLeft;
						topRight = top;
						right = center;
						bottomRight = bottom;
					}
				}
			}
			// Top and bottom rows for columns 1 to width-2, with the row outside the image
			// replaced by the edge row itself.
			if (width >= 3)
			{
				if (height >= 2)
				{
					// Row 0, where the top neighbours are the same pixels as the centre row.
					output = buffer + 1;
					topLeft = (byte*)source;
					left = topLeft;
					bottomLeft = left + rowBytes;
					top = topLeft + 4;
					center = top;
					bottom = bottomLeft + 4;
					topRight = top + 4;
					right = topRight;
					bottomRight = bottom + 4;
					for (int x = 0; x < width - 2; x++)
					{
						*output = FilterPixel(topLeft, top, topRight, left, center, right, bottomLeft, bottom, bottomRight);
						output++;
						topLeft += 4;
						left = topLeft;
						bottomLeft += 4;
						top = topLeft + 4;
						center = top;
						bottom = bottomLeft + 4;
						topRight = top + 4;
						right = topRight;
						bottomRight = bottom + 4;
					}
					// Last row, column 1. The row above starts at source + width*height - 2*width,
					// and the bottom neighbours reuse the last row.
					output = buffer + width * height - width + 1;
					topLeft = (byte*)(source + width * height - (width << 1));
					left = topLeft + rowBytes;
					bottomLeft = left;
					top = topLeft + 4;
					center = left + 4;
					bottom = center;
					topRight = top + 4;
					right = center + 4;
					bottomRight = right;
					for (int x = 0; x < width - 2; x++)
					{
						*output = FilterPixel(topLeft, top, topRight, left, center, right, bottomLeft, bottom, bottomRight);
						output++;
						topLeft += 4;
						left += 4;
						bottomLeft = left;
						top = topLeft + 4;
						center = left + 4;
						bottom = center;
						topRight = top + 4;
						right = center + 4;
						bottomRight = right;
					}
				}
				else
				{
					// Single-row image: all three neighbour rows are row 0.
					output = buffer + 1;
					topLeft = (byte*)source;
					left = topLeft;
					bottomLeft = left;
					top = topLeft + 4;
					center = top;
					bottom = center;
					topRight = top + 4;
					right = topRight;
					bottomRight = right;
					for (int x = 0; x < width - 2; x++)
					{
						*output = FilterPixel(topLeft, top, topRight, left, center, right, bottomLeft, bottom, bottomRight);
						output++;
						topLeft += 4;
						left = topLeft;
						bottomLeft = left;
						top = topLeft + 4;
						center = top;
						bottom = center;
						topRight = top + 4;
						right = topRight;
						bottomRight = right;
					}
				}
			}
			// Corners, each with the missing row and column replaced by the corner's own row and
			// column.
			if (width >= 2 && height >= 2)
			{
				output = buffer;
				topLeft = (byte*)source;
				left = topLeft;
				bottomLeft = left + rowBytes;
				top = topLeft;
				center = top;
				bottom = bottomLeft;
				topRight = top + 4;
				right = topRight;
				bottomRight = bottom + 4;
				*output = FilterPixel(topLeft, top, topRight, left, center, right, bottomLeft, bottom, bottomRight);
				output = buffer + width - 1;
				topRight = (byte*)(source + width - 1);
				right = topRight;
				bottomRight = right + rowBytes;
				top = topRight;
				center = top;
				bottom = bottomRight;
				topLeft = top - 4;
				left = topLeft;
				bottomLeft = bottom - 4;
				*output = FilterPixel(topLeft, top, topRight, left, center, right, bottomLeft, bottom, bottomRight);
				output = buffer + width * height - width;
				topLeft = (byte*)(source + width * height - (width << 1));
				left = topLeft + rowBytes;
				bottomLeft = left;
				top = topLeft;
				center = left;
				bottom = center;
				topRight = top + 4;
				right = center + 4;
				bottomRight = right;
				*output = FilterPixel(topLeft, top, topRight, left, center, right, bottomLeft, bottom, bottomRight);
				output = buffer + width * height - 1;
				topRight = (byte*)(source + width * height - width - 1);
				right = topRight + rowBytes;
				bottomRight = right;
				top = topRight;
				center = right;
				bottom = center;
				topLeft = top - 4;
				left = center - 4;
				bottomLeft = left;
				*output = FilterPixel(topLeft, top, topRight, left, center, right, bottomLeft, bottom, bottomRight);
			}
			else if (width == 1 && height == 1)
			{
				// A 1×1 image: all nine pointers address one pixel, so each channel sum is 15c -
				// 8c = 7c.
				output = buffer;
				topLeft = (byte*)source;
				left = topLeft;
				bottomLeft = left;
				top = topLeft;
				center = top;
				bottom = center;
				topRight = top;
				right = topRight;
				bottomRight = right;
				*output = FilterPixel(topLeft, top, topRight, left, center, right, bottomLeft, bottom, bottomRight);
			}
			else if (width == 1)
			{
				// Writes the first and last pixel of a single column; any pixels between them came
				// from the column pass above.
				output = buffer;
				topLeft = (byte*)source;
				left = topLeft;
				bottomLeft = left + 4;
				top = topLeft;
				center = top;
				bottom = bottomLeft;
				topRight = top;
				right = topRight;
				bottomRight = bottom;
				*output = FilterPixel(topLeft, top, topRight, left, center, right, bottomLeft, bottom, bottomRight);
				output = buffer + width * height - width;
				topLeft = (byte*)(source + width * height - (width << 1));
				left = topLeft + 4;
				bottomLeft = left;
				top = topLeft;
				center = left;
				bottom = center;
				topRight = top;
				right = center;
				bottomRight = right;
				*output = FilterPixel(topLeft, top, topRight, left, center, right, bottomLeft, bottom, bottomRight);
			}
			else
			{
				// Reached only for a single row of two or more pixels. It writes the two end
				// pixels; any between them came from the row pass.
				output = buffer;
				topLeft = (byte*)source;
				left = topLeft;
				bottomLeft = left;
				top = topLeft;
				center = top;
				bottom = center;
				topRight = top + 4;
				right = topRight;
				bottomRight = right;
				*output = FilterPixel(topLeft, top, topRight, left, center, right, bottomLeft, bottom, bottomRight);
				output = buffer + width - 1;
				topRight = (byte*)(source + width - 1);
				right = topRight;
				bottomRight = right;
				top = topRight;
				center = top;
				bottom = center;
				topLeft = top - 4;
				left = topLeft;
				bottomLeft = left;
				*output = FilterPixel(topLeft, top, topRight, left, center, right, bottomLeft, bottom, bottomRight);
			}
			// A pooled block must be copied back, because it is the only place the result exists.
			if (copyBack || block != null)
			{
				for (int index = 0; index < pixelCount; index++)
				{
					source[index] = buffer[index];
				}
			}
			// Nulling block after disposal keeps the catch from releasing it a second time.
			if (block != null)
			{
				block.Dispose();
				block = null;
			}
		}
		catch (Exception e)
		{
			if (block != null)
			{
				block.Dispose();
				block = null;
			}
			// Every failure inside the try, including AbortException, reaches the caller as
			// LookupMissException wrapping the original.
			throw new LookupMissException(e);
		}
	}

	/// <summary>
	/// Filters one pixel from nine 4-byte neighbour pointers, which may alias each other at the
	/// image border. Bytes 0–2 of the result are filtered and byte 3 is 255.
	/// </summary>
	private unsafe static uint FilterPixel(byte* topLeft, byte* top, byte* topRight, byte* left, byte* center, byte* right, byte* bottomLeft, byte* bottom, byte* bottomRight)
	{
		uint pixel = 0u;
		byte* channels = (byte*)(&pixel);
		for (int channel = 0; channel < 3; channel++)
		{
			// Weights are 15 for the centre and -1 for each neighbour, summing to 7, so a flat
			// region of value v gives 7v. For example, centre 200 with neighbours 100 gives 3000 -
			// 800 = 2200.
			int sum = -topLeft[channel] + -top[channel] + -topRight[channel] + -left[channel] + ((center[channel] << 4) - center[channel]) + -right[channel] + -bottomLeft[channel] + -bottom[channel] + -bottomRight[channel];
			// Branchless clamp at zero: sum >> 31 is -1 for a negative sum, so the mask zeroes it.
			// Centre 50 with neighbours 100 gives -50, which becomes 0.
			sum = ~(sum >> 31) & sum;
			// overflow is -1 only when sum exceeds 1785 (7 × 255, the largest flat-region value),
			// and the next line then selects 1785. So 2200 becomes 1785, and the table index stays
			// within 0..1785.
			int overflow = (1785 - sum) >> 31;
			sum = (~overflow & sum) | (overflow & 1785);
			channels[channel] = global::ImageLookupTables.Step7Table[sum];
		}
		// The fourth byte is set to 255 rather than filtered.
		channels[3] = 255;
		return pixel;
	}
}
