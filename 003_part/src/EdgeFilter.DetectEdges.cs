/*
 * Runs a 3x3 filter over a width-by-height block of 32-bit pixels. DetectEdges covers the
 * interior, the border strips and the corners, passing FilterAt neighbor coordinates clamped to
 * the image. FilterAt weighs the center against its eight neighbors for the first three bytes of
 * each pixel. Results land in the caller's buffer or a pooled block and are copied back into
 * pixels when needed.
 */
using System;

internal sealed partial class EdgeFilter
{
	/// <summary>
	/// Upper clamp for the response, equal to 8 * 255; the raw response can reach 16 * 255 = 4080.
	/// </summary>
	private const int EdgeResponseLimit = 2040;

	/// <summary>
	/// Output goes only to target during the pass, so every FilterAt call reads unfiltered input;
	/// pixels changes only in the final copy.
	/// </summary>
	private static unsafe void DetectEdges(int width, int height, uint* pixels, uint* buffer, bool copyBack)
	{
		PooledBlock block = null;
		uint* target = null;
		if (width < 1)
		{
			throw new InvalidArgumentException();
		}
		if (height < 1)
		{
			throw new InvalidArgumentException();
		}
		if ((nuint)(nint)pixels == 0u)
		{
			throw new InvalidArgumentException();
		}
		try
		{
			int count = width * height;
			if ((nuint)(nint)buffer == 0u)
			{
				// Four bytes per pixel, rounded up to a multiple of 4096: a 10x10 image needs 400
				// bytes, rounds down to 0, and so gets 4096.
				int byteCount = count << 2;
				int roundedDown = byteCount >> 12 << 12;
				block = BlockAllocator.AllocateStandardBytes((roundedDown == byteCount) ? byteCount : (roundedDown + 4096), false);
				if (block == null)
				{
					throw new AbortException();
				}
				target = (uint*)block.baseAddress;
			}
			else
			{
				target = buffer;
			}
			int lastX = width - 1;
			int lastY = height - 1;
			// Interior pixels have all eight neighbors in range; row 0, row lastY, column 0 and
			// column lastX follow with clamped coordinates.
			if (width >= 3 && height >= 3)
			{
				for (int y = 1; y < lastY; y++)
				{
					for (int x = 1; x < lastX; x++)
					{
						target[y * width + x] = FilterAt(pixels, width, x - 1, x, x + 1, y - 1, y, y + 1);
					}
				}
			}
			if (height >= 3)
			{
				if (width >= 2)
				{
					for (int y = 1; y < lastY; y++)
					{
						// The missing left column is replaced by column 0, so the center also
						// counts as its own left neighbor.
						target[y * width] = FilterAt(pixels, width, 0, 0, 1, y - 1, y, y + 1);
					}
					for (int y = 1; y < lastY; y++)
					{
						target[y * width + lastX] = FilterAt(pixels, width, lastX - 1, lastX, lastX, y - 1, y, y + 1);
					}
				}
				else
				{
					// A one-column image uses column 0 for all three columns.
					for (int y = 1; y < lastY; y++)
					{
						target[y] = FilterAt(pixels, width, 0, 0, 0, y - 1, y, y + 1);
					}
				}
			}
			if (width >= 3)
			{
				if (height >= 2)
				{
					for (int x = 1; x < lastX; x++)
					{
						target[x] = FilterAt(pixels, width, x - 1, x, x + 1, 0, 0, 1);
					}
					for (int x = 1; x < lastX; x++)
					{
						target[lastY * width + x] = FilterAt(pixels, width, x - 1, x, x + 1, lastY - 1, lastY, lastY);
					}
				}
				else
				{
					for (int x = 1; x < lastX; x++)
					{
						target[x] = FilterAt(pixels, width, x - 1, x, x + 1, 0, 0, 0);
					}
				}
			}
			if (width >= 2 && height >= 2)
			{
				target[0] = FilterAt(pixels, width, 0, 0, 1, 0, 0, 1);
				target[lastX] = FilterAt(pixels, width, lastX - 1, lastX, lastX, 0, 0, 1);
				target[lastY * width] = FilterAt(pixels, width, 0, 0, 1, lastY - 1, lastY, lastY);
				target[lastY * width + lastX] = FilterAt(pixels, width, lastX - 1, lastX, lastX, lastY - 1, lastY, lastY);
			}
			else if (width == 1 && height == 1)
			{
				target[0] = FilterAt(pixels, width, 0, 0, 0, 0, 0, 0);
			}
			else if (width == 1)
			{
				target[0] = FilterAt(pixels, width, 0, 0, 0, 0, 0, 1);
				target[lastY] = FilterAt(pixels, width, 0, 0, 0, lastY - 1, lastY, lastY);
			}
			else
			{
				target[0] = FilterAt(pixels, width, 0, 0, 1, 0, 0, 0);
				target[lastX] = FilterAt(pixels, width, lastX - 1, lastX, lastX, 0, 0, 0);
			}
			// A pooled block is freed next, so its results must be copied; a caller buffer is
			// copied only when copyBack is set.
			if (copyBack || block != null)
			{
				for (int index = 0; index < count; index++)
				{
					pixels[index] = target[index];
				}
			}
			if (block != null)
			{
				block.Dispose();
				block = null;
			}
		}
		catch (Exception ex)
		{
			// Frees the block on any failure, including a failed allocation, before wrapping the
			// error in LookupMissException.
			if (block != null)
			{
				block.Dispose();
				block = null;
			}
			throw new LookupMissException(ex);
		}
	}

	private static unsafe uint FilterAt(uint* pixels, int width, int leftColumn, int middleColumn, int rightColumn, int topRow, int middleRow, int bottomRow)
	{
		byte* topLeft = (byte*)(pixels + topRow * width + leftColumn);
		byte* top = (byte*)(pixels + topRow * width + middleColumn);
		byte* topRight = (byte*)(pixels + topRow * width + rightColumn);
		byte* left = (byte*)(pixels + middleRow * width + leftColumn);
		byte* center = (byte*)(pixels + middleRow * width + middleColumn);
		byte* right = (byte*)(pixels + middleRow * width + rightColumn);
		byte* bottomLeft = (byte*)(pixels + bottomRow * width + leftColumn);
		byte* bottom = (byte*)(pixels + bottomRow * width + middleColumn);
		byte* bottomRight = (byte*)(pixels + bottomRow * width + rightColumn);
		uint result = 0u;
		// Views result as four bytes so each channel is written at the same byte offset it was
		// read from.
		byte* channels = (byte*)(&result);
		for (int channel = 0; channel < 3; channel++)
		{
			// Flat input still gives a positive response: nine pixels of value 100 give 1600 - 800
			// = 800.
			int response = (center[channel] << 4) - topLeft[channel] - top[channel] - topRight[channel] - left[channel] - right[channel] - bottomLeft[channel] - bottom[channel] - bottomRight[channel];
			if (response < 0)
			{
				response = 0;
			}
			else if (response > EdgeResponseLimit)
			{
				response = EdgeResponseLimit;
			}
			// The clamp keeps the table index between 0 and 2040.
			channels[channel] = ImageLookupTables.Step8Table[response];
		}
		channels[3] = 255;
		return result;
	}
}
