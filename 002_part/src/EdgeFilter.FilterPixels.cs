/*
 * Computes a 3x3 neighbourhood filter over a width-by-height image of 32-bit pixels. Each output
 * pixel is a ClampTable entry, indexed by the sum of the lowest bytes of its nine neighbours,
 * repeated in three bytes with the fourth set to 255. FilterPixels validates input, chooses a
 * target buffer, then visits every pixel once: interior, edges, corners. FilterPixelAt reads only
 * source and writes only target.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
internal sealed partial class EdgeFilter
{
	private unsafe static void FilterPixels(int width, int height, uint* source, uint* buffer, bool copyBack)
	{
		int count = 0;
		NativeBuffer allocation = null;
		uint* target = null;
		// These checks sit outside the try block, so they throw IndexFault directly rather than a
		// wrapped FormatFault.
		if (width < 1)
		{
			throw new IndexFault();
		}
		if (height < 1)
		{
			throw new IndexFault();
		}
		if (source == null)
		{
			throw new IndexFault();
		}
		try
		{
			count = width * height;
			if (buffer == null)
			{
				// The byte size is rounded up to whole 4096-byte pages; for example 10x10 pixels
				// gives 400 bytes and pageAligned 0, so 4096 bytes are requested.
				int size = count << 2;
				int pageAligned = size >> 12 << 12;
				allocation = BufferAllocator.dhx(pageAligned == size ? size : pageAligned + 4096, false);
				if (allocation == null)
				{
					throw new EmptyFault();
				}
				target = (uint*)allocation.dhc;
			}
			else
			{
				target = buffer;
			}
			if (width >= 3 && height >= 3)
			{
				for (int y = 1; y < height - 1; y++)
				{
					for (int x = 1; x < width - 1; x++)
					{
						FilterPixelAt(source, target, width, height, x, y);
					}
				}
			}
			if (height >= 3)
			{
				for (int y = 1; y < height - 1; y++)
				{
					FilterPixelAt(source, target, width, height, 0, y);
				}
				if (width >= 2)
				{
					for (int y = 1; y < height - 1; y++)
					{
						FilterPixelAt(source, target, width, height, width - 1, y);
					}
				}
			}
			if (width >= 3)
			{
				for (int x = 1; x < width - 1; x++)
				{
					FilterPixelAt(source, target, width, height, x, 0);
				}
				if (height >= 2)
				{
					for (int x = 1; x < width - 1; x++)
					{
						FilterPixelAt(source, target, width, height, x, height - 1);
					}
				}
			}
			FilterPixelAt(source, target, width, height, 0, 0);
			if (width >= 2)
			{
				FilterPixelAt(source, target, width, height, width - 1, 0);
			}
			if (height >= 2)
			{
				FilterPixelAt(source, target, width, height, 0, height - 1);
			}
			if (width >= 2 && height >= 2)
			{
				FilterPixelAt(source, target, width, height, width - 1, height - 1);
			}
			// A temporary allocation is released just below, so when one was used the result is
			// always copied into source.
			if (copyBack || allocation != null)
			{
				for (int i = 0; i < count; i++)
				{
					source[i] = target[i];
				}
			}
			if (allocation != null)
			{
				allocation.Dispose();
				allocation = null;
			}
		}
		catch (Exception ex)
		{
			if (allocation != null)
			{
				allocation.Dispose();
				allocation = null;
			}
			// Any failure inside the try, including EmptyFault, frees the temporary allocation and
			// is rethrown wrapped in FormatFault.
			throw new FormatFault((object)ex);
		}
	}

	private unsafe static void FilterPixelAt(uint* source, uint* target, int width, int height, int x, int y)
	{
		int sum = 0;
		// Out-of-range neighbours are clamped to the nearest edge row or column, so border pixels
		// still sum nine samples, giving a range of 0 to 2295.
		for (int dy = -1; dy <= 1; dy++)
		{
			int row = y + dy;
			if (row < 0)
			{
				row = 0;
			}
			if (row >= height)
			{
				row = height - 1;
			}
			for (int dx = -1; dx <= 1; dx++)
			{
				int column = x + dx;
				if (column < 0)
				{
					column = 0;
				}
				if (column >= width)
				{
					column = width - 1;
				}
				sum += *(byte*)(source + row * width + column);
			}
		}
		uint value = 0u;
		byte* pixel = (byte*)(&value);
		*pixel = LookupTables.ClampTable[sum];
		pixel[1] = *pixel;
		pixel[2] = *pixel;
		pixel[3] = byte.MaxValue;
		target[y * width + x] = value;
	}
}
