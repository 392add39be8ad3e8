using System;
internal abstract partial class PixelBuffer : IDisposable
{

	/// <summary>
	/// Writes into this buffer. Both inputs must match its size exactly, so one pixel index serves
	/// all three buffers.
	/// </summary>
	internal unsafe bool Blend(PixelBuffer foreground, PixelBuffer background, int amount)
	{
		if (IsDisposed)
		{
			throw new EmptyStateException();
		}
		if (foreground == null)
		{
			throw new InvalidArgumentException();
		}
		if (foreground.Width != Width || foreground.Height != Height)
		{
			throw new InvalidArgumentException();
		}
		if (background == null)
		{
			throw new InvalidArgumentException();
		}
		if (background.Width != Width || background.Height != Height)
		{
			throw new InvalidArgumentException();
		}
		// The tables are laid out in rows of 256 doubles, one row per weight step from 0 to 1024.
		if (amount < 0 || amount > 1024)
		{
			throw new InvalidArgumentException();
		}
		// Each colour is read through a byte pointer so that channels 0 to 2 can be indexed
		// directly. Byte 3 of resultColor is never written, so every blended pixel gets 0 in its
		// fourth byte.
		uint foregroundColor = default(uint);
		byte* foregroundBytes = (byte*)(&foregroundColor);
		uint backgroundColor = default(uint);
		byte* backgroundBytes = (byte*)(&backgroundColor);
		uint resultColor = default(uint);
		byte* resultBytes = (byte*)(&resultColor);
		uint* foregroundPixel = null;
		uint* backgroundPixel = null;
		uint* targetPixel = null;
		// A weight of 0 skips the tables and copies the background unchanged.
		if (amount == 0)
		{
			backgroundPixel = background.Pixels;
			targetPixel = Pixels;
			for (int i = 0; i < Width * Height; i++)
			{
				*targetPixel = *backgroundPixel;
				backgroundPixel++;
				targetPixel++;
			}
			return true;
		}
		if (amount == 1024)
		{
			foregroundPixel = foreground.Pixels;
			targetPixel = Pixels;
			for (int i = 0; i < Width * Height; i++)
			{
				*targetPixel = *foregroundPixel;
				foregroundPixel++;
				targetPixel++;
			}
			return true;
		}
		// 262144 is 1024 rows of 256. The foreground reads row (1024 - amount) and the background
		// reads row amount. For example, amount 256 uses foreground row 768 and background row
		// 256.
		double* foregroundTable = ImageLookupTables.ScaleTable + 262144 - (long)((ulong)(amount << 8));
		double* backgroundTable = ImageLookupTables.ScaleTable + (amount << 8);
		foregroundPixel = foreground.Pixels;
		backgroundPixel = background.Pixels;
		targetPixel = Pixels;
		for (int i = 0; i < Width * Height; i++)
		{
			foregroundColor = *foregroundPixel;
			backgroundColor = *backgroundPixel;
			// The two table entries are added and truncated to an int, which can exceed 255.
			int channel = (int)(foregroundTable[*foregroundBytes] + backgroundTable[*backgroundBytes]);
			// For a sum of 256 to 511, channel >> 8 is 1, so the mask is all ones and the channel
			// saturates to 255. For a sum of 0 to 255, the mask is 0 and the value passes through.
			int clampMask = -(channel >> 8);
			channel = (channel | clampMask) & 0xFF;
			*resultBytes = (byte)channel;
			channel = (int)(foregroundTable[foregroundBytes[1]] + backgroundTable[backgroundBytes[1]]);
			clampMask = -(channel >> 8);
			channel = (channel | clampMask) & 0xFF;
			resultBytes[1] = (byte)channel;
			channel = (int)(foregroundTable[foregroundBytes[2]] + backgroundTable[backgroundBytes[2]]);
			clampMask = -(channel >> 8);
			channel = (channel | clampMask) & 0xFF;
			resultBytes[2] = (byte)channel;
			*targetPixel = resultColor;
			foregroundPixel++;
			backgroundPixel++;
			targetPixel++;
		}
		return true;
	}

	/// <summary>
	/// Places source at offsetX/offsetY, measured from the corner chosen by fromLeft and fromTop,
	/// and clips it to this buffer. amount 0 copies the source pixels. Other values blend the
	/// source over the pixels already here. Returns false when no source pixel lands inside.
}
